// Stand-in for the Unity engine: renderers, Material, Shader, Graphics, GL, Light, Mesh, MeshFilter, UnityEngine.Rendering; nothing draws, state is kept.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { On = 1, TwoSided }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        [System.NonSerialized] readonly HashSet<Material> instances = new HashSet<Material>(); // the copies this renderer made (a clone makes its own)

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = (Material[])value.Clone(); }

        /// <summary>As Unity: the first get copies the shared material into an instance that only this renderer uses.</summary>
        public Material material
        {
            get { if (shared.Length == 0) return null; return shared[0] = Instance(shared[0]); }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) shared[i] = Instance(shared[i]); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        Material Instance(Material m)
        {
            if (m == null || instances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            instances.Add(copy);
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        Vector2? m_size;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        /// <summary>The sprite's size in world units until set.</summary>
        public Vector2 size
        {
            get => m_size ?? (sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero);
            set => m_size = value;
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public void SetPositions(Vector3[] positions) => System.Array.Copy(positions, this.positions, System.Math.Min(positions.Length, this.positions.Length));
    }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        internal Shader() { }

        /// <summary>Never null: one shader object per name.</summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        static readonly int colorId = Shader.PropertyToID("_Color"), mainTexId = Shader.PropertyToID("_MainTex");

        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            enableInstancing = source.enableInstancing;
            props = new Dictionary<int, object>(source.props);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public Color color { get => props.TryGetValue(colorId, out var v) ? (Color)v : Color.white; set => props[colorId] = value; }
        public Texture mainTexture { get => GetTexture(mainTexId); set => props[mainTexId] = value; }

        T Get<T>(int id) => props.TryGetValue(id, out var v) && v is T t ? t : default;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => props[nameID] = value;
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);
        public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => props[nameID] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
