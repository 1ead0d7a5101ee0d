// Stand-in for the Unity engine: the host-facing helpers that make assets (clips, shaders, mixers,
// sprites, meshes) the way the editor would.
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public static AudioClip Clip(string name, float length) => new AudioClip(name, length);

        // Registers a shader declaring these properties, so Shader.Find finds it by name.
        public static Shader Shader(string name, params string[] properties) => UnityEngine.Shader.Register(name, properties);

        // groups are paths such as "Master/Music"; each exposed parameter starts at 0.
        public static AudioMixer Mixer(string[] groups, params string[] exposedParameters)
        {
            var mixer = new AudioMixer { name = "Mixer" };
            foreach (var path in groups)
                mixer.groups.Add(new AudioMixerGroup { name = path.Split('/').Last(), path = path, audioMixer = mixer });
            foreach (var p in exposedParameters) mixer.exposed[p] = 0f;
            return mixer;
        }

        public static Sprite Sprite(string name) => new Sprite { name = name };
        public static Mesh Mesh(string name, Bounds bounds) => new Mesh { name = name, bounds = bounds };
    }
}
