// Stand-in for the Unity engine: Renderer (own material copy on first read), MeshRenderer,
// LineRenderer, Light, Camera (main, projection values, ViewportToWorldPoint) and Animator. They
// keep their state; nothing is drawn or animated.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [NonSerialized] private Material ownCopy;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        public Material material
        {
            get
            {
                if (sharedMaterial != null && !ReferenceEquals(ownCopy, sharedMaterial))
                    sharedMaterial = ownCopy = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                return sharedMaterial;
            }
            set => sharedMaterial = ownCopy = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length) Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds");
            else positions[index] = position;
        }

        public Vector3 GetPosition(int index) => positions[index];
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;

        // The first enabled camera tagged MainCamera on an active object in the scene.
        public static Camera main => Engine.Components.OfType<Camera>()
            .FirstOrDefault(c => c != null && c.gameObject.InScene && c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        // x, y in 0..1 across the view; z is the distance ahead of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float halfHeight = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((p.x * 2f - 1f) * halfHeight * aspect, (p.y * 2f - 1f) * halfHeight, p.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Animator : Behaviour
    {
        public bool applyRootMotion { get; set; }

        // The hash of the state last started by Play or CrossFade (0 before any).
        public int playedStateHash { get; private set; }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name) h = (h ^ ch) * 16777619;
            return (int)h;
        }

        public void Play(string stateName) => Play(StringToHash(stateName));
        public void Play(int stateNameHash) => playedStateHash = stateNameHash;
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) => playedStateHash = stateHashName;
    }
}
