// Stand-in for the Unity engine: AudioSource, AudioClip, AudioMixer and AudioMixerGroup. Sources keep
// their settings and play state (one-shots are recorded); the mixer keeps its exposed values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] private bool playing, paused;
        [NonSerialized] private List<AudioClip> oneShots = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => playing && !paused;

        // The clips given to PlayOneShot, in order: Count is the number of one-shots, the last is the latest.
        public IReadOnlyList<AudioClip> playedOneShots => oneShots;

        public void Play()
        {
            playing = true;
            paused = false;
        }

        public void Stop() => playing = paused = false;
        public void Pause() => paused = playing;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => oneShots.Add(clip);

        // Play on awake: a source with a clip starts when it becomes enabled on an active object.
        private void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        internal readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        // False for a name the mixer does not expose.
        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);

        // The groups whose path ("Master/Music") contains subPath.
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            groups.Where(g => g.path.IndexOf(subPath ?? "", StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
    }

    public class AudioMixerGroup : Object
    {
        internal string path;

        public AudioMixer audioMixer { get; internal set; }
    }
}
