// Stand-in for the Unity engine: Shader (a registry the host fills, property ids), Material (keeps
// its properties, keywords and texture offsets), Texture, Texture2D, Sprite and Mesh. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> registered = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal readonly HashSet<int> properties = new HashSet<int>();

        internal static Shader Register(string name, string[] propertyNames)
        {
            var shader = new Shader { name = name };
            foreach (var p in propertyNames) shader.properties.Add(PropertyToID(p));
            return registered[name] = shader;
        }

        public static Shader Find(string name) => registered.TryGetValue(name, out var s) ? s : null;

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
        private readonly HashSet<int> declared = new HashSet<int>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            if (shader != null) declared.UnionWith(shader.properties);
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (var p in source.values) values[p.Key] = p.Value;
            foreach (var p in source.offsets) offsets[p.Key] = p.Value;
            declared.UnionWith(source.declared);
            keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture
        {
            get => values.TryGetValue(Shader.PropertyToID("_MainTex"), out var v) ? v as Texture : null;
            set => values[Shader.PropertyToID("_MainTex")] = value;
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// True for any property that was ever set or given an offset, not only those the shader
        /// declares, unlike Unity, where HasProperty asks the material's shader.
        /// </summary>
        public bool HasProperty(int id) => declared.Contains(id) || values.ContainsKey(id) || offsets.ContainsKey(id);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => values[id] = value;
        /// <summary>
        /// An unset colour reads as default here, and GetFloat below reads 0, where Unity returns
        /// the shader's default value for a declared property.
        /// </summary>
        public Color GetColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : default;

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public float GetFloat(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0f;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        public void SetTextureOffset(string name, Vector2 value) => offsets[Shader.PropertyToID(name)] = value;
    }

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly Color[] pixels;

        /// <summary>
        /// The format and mip flag are ignored, and Apply below does nothing, where Unity uploads
        /// the pixels to the GPU.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void Apply() { }
    }

    public class Sprite : Object
    {
        internal Sprite() { }
    }

    public class Mesh : Object
    {
        internal Mesh() { }
        public Bounds bounds { get; internal set; }
    }
}
