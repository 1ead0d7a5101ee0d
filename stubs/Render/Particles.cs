// Stand-in for the Unity engine: ParticleSystem with the modules the scripts set (main, emission,
// shape, colour and size over lifetime), MinMaxCurve, MinMaxGradient, Burst and
// ParticleSystemRenderer. Values live on the ParticleSystem; no particle is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Hierarchy, Local }
    public enum ParticleSystemShapeType { Sphere, Cone }
    public enum ParticleSystemRenderMode { Billboard }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        internal float duration = 5f;
        internal bool loop = true, playOnAwake = true;
        internal MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, gravityModifier = 0f;
        internal MinMaxGradient startColor = Color.white;
        internal ParticleSystemSimulationSpace simulationSpace;
        internal ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        internal bool emissionEnabled = true;
        internal MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
        internal List<Burst> bursts = new List<Burst>();
        internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        internal float shapeRadius = 1f;
        internal bool colorOverLifetimeEnabled, sizeOverLifetimeEnabled;
        internal MinMaxGradient colorOverLifetimeColor = Color.white;
        internal MinMaxCurve sizeOverLifetimeSize = 1f;
        [NonSerialized] private bool playing;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        public bool isPlaying => playing;

        public void Play(bool withChildren = true)
        {
            foreach (var ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) ps.playing = true;
        }

        /// <summary>
        /// stopBehavior is ignored, so both behaviours just mark the systems as not playing;
        /// Unity's StopEmittingAndClear also removes live particles, and this stub has none.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) ps.playing = false;
        }

        // Play on awake: the system starts when its object becomes active.
        private void OnEnable()
        {
            if (playOnAwake) playing = true;
        }

        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public MinMaxCurve startRotation { get => ps.startRotation; set => ps.startRotation = value; }
            public MinMaxCurve gravityModifier { get => ps.gravityModifier; set => ps.gravityModifier = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => ps.scalingMode; set => ps.scalingMode = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => ps.rateOverDistance; set => ps.rateOverDistance = value; }

            public void SetBurst(int index, Burst burst)
            {
                while (ps.bursts.Count <= index) ps.bursts.Add(default);
                ps.bursts[index] = burst;
            }

        }

        public struct ShapeModule
        {
            private readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemShapeType shapeType { get => ps.shapeType; set => ps.shapeType = value; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.colorOverLifetimeEnabled; set => ps.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => ps.colorOverLifetimeColor; set => ps.colorOverLifetimeColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.sizeOverLifetimeEnabled; set => ps.sizeOverLifetimeEnabled = value; }
            public MinMaxCurve size { get => ps.sizeOverLifetimeSize; set => ps.sizeOverLifetimeSize = value; }
        }

        /// <summary>
        /// Keeps only a time and a count; Unity's Burst also carries a cycle count, a repeat
        /// interval and a probability.
        /// </summary>
        public struct Burst
        {
            public float time;
            public int count;
            public Burst(float time, short count) { this.time = time; this.count = count; }
        }

        /// <summary>
        /// Unlike Unity's MinMaxCurve, no mode records which form was built: the constant
        /// constructor leaves curve null and the multiplier at 0, the curve constructor zeroes both
        /// constants, and nothing here evaluates the curve.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curveMultiplier = 0f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = 0f; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }

        /// <summary>
        /// No mode is kept here either: a colour converts with gradient left null, and the gradient
        /// constructor leaves color at default.
        /// </summary>
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Gradient gradient) { color = default; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }
    }
}
