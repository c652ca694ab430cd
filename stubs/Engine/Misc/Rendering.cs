// Stand-in for the Unity engine's rendering API without a renderer: UnityEngine.Light, RenderSettings,
// QualitySettings, Renderer/MeshRenderer/SkinnedMeshRenderer/SpriteRenderer/LineRenderer,
// Mesh, MeshFilter, Material, Shader, MaterialPropertyBlock, Gizmos and UnityEngine.Rendering enums. Values set
// are kept and given back; renderer bounds come from the mesh bounds and the transform.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    /// <summary>A light: its settings kept as values.</summary>
    public class Light : Behaviour
    {
        [SerializeField] private LightType m_Type = LightType.Point;
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private float m_SpotAngle = 30f;
        [SerializeField] private LightShadows m_Shadows = LightShadows.None;
        [SerializeField] private float m_ShadowStrength = 1f;
        [SerializeField] private float m_BounceIntensity = 1f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private float m_ColorTemperature = 6570f;

        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = Math.Max(0f, value); } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public float spotAngle { get { return m_SpotAngle; } set { m_SpotAngle = value; } }
        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
        public float shadowStrength { get { return m_ShadowStrength; } set { m_ShadowStrength = Mathf.Clamp01(value); } }
        public float bounceIntensity { get { return m_BounceIntensity; } set { m_BounceIntensity = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public float colorTemperature { get { return m_ColorTemperature; } set { m_ColorTemperature = value; } }
    }

    /// <summary>Scene lighting settings, kept as values.</summary>
    public static class RenderSettings
    {
        static RenderSettings() { ResetState(); }

        internal static void ResetState()
        {
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
            ambientIntensity = 1f;
            ambientMode = AmbientMode.Skybox;
            skybox = null;
            sun = null;
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogMode = FogMode.ExponentialSquared;
            fogDensity = 0.01f;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
            reflectionIntensity = 1f;
            subtractiveShadowColor = new Color(0.42f, 0.478f, 0.627f, 1f);
        }

        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }

        /// <summary>Same value as ambientSkyColor (flat ambient).</summary>
        public static Color ambientLight { get { return ambientSkyColor; } set { ambientSkyColor = value; } }

        public static float ambientIntensity { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static float reflectionIntensity { get; set; }
        public static Color subtractiveShadowColor { get; set; }
    }

    /// <summary>Quality levels (the engine's default list) and settings, kept as values.</summary>
    public static class QualitySettings
    {
        private static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int s_Level;

        static QualitySettings() { ResetState(); }

        internal static void ResetState()
        {
            s_Level = 3;
            vSyncCount = 1;
            antiAliasing = 0;
            shadows = ShadowQuality.All;
            shadowDistance = 150f;
            lodBias = 1f;
            pixelLightCount = 4;
            masterTextureLimit = 0;
            maxQueuedFrames = 2;
            softParticles = false;
            realtimeReflectionProbes = true;
        }

        public static string[] names { get { return (string[])s_Names.Clone(); } }

        public static int GetQualityLevel() { return s_Level; }

        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = Math.Max(0, Math.Min(s_Names.Length - 1, index));
        }

        public static void IncreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(s_Level + 1); }
        public static void DecreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(s_Level - 1); }

        public static int vSyncCount { get; set; }
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; }
        public static float shadowDistance { get; set; }
        public static float lodBias { get; set; }
        public static int pixelLightCount { get; set; }
        public static int masterTextureLimit { get; set; }
        public static int maxQueuedFrames { get; set; }
        public static bool softParticles { get; set; }
        public static bool realtimeReflectionProbes { get; set; }
    }

    /// <summary>A shader, identified by name.</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();

        public Shader() { }

        /// <summary>The shader of that name (one instance per name).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Shaders)
            {
                Shader s;
                if (!s_Shaders.TryGetValue(name, out s) || s == null)
                {
                    s = new Shader();
                    s.name = name;
                    s_Shaders[name] = s;
                }
                return s;
            }
        }

        /// <summary>A stable id per property name.</summary>
        public static int PropertyToID(string name)
        {
            if (name == null) name = string.Empty;
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Names.Count + 1;
                    s_Ids[name] = id;
                    s_Names.Add(name);
                }
                return id;
            }
        }

        internal static string IdToName(int id)
        {
            lock (s_Ids) return id >= 1 && id <= s_Names.Count ? s_Names[id - 1] : "#" + id;
        }

        public bool isSupported { get { return true; } }
        public int renderQueue { get { return 2000; } }
    }

    /// <summary>
    /// Named shader properties (colours, floats, textures, vectors), shared by Material and MaterialPropertyBlock.
    /// Kept in lists so that Instantiate copies them.
    /// </summary>
    [Serializable]
    internal class MiscPropertySet
    {
        [Serializable]
        internal class Table<T>
        {
            [SerializeField] private List<string> m_Names = new List<string>();
            [SerializeField] private List<T> m_Values = new List<T>();

            public int Count { get { return m_Names.Count; } }

            public bool ContainsKey(string n) { return m_Names.IndexOf(n) >= 0; }

            public bool TryGetValue(string n, out T v)
            {
                int i = m_Names.IndexOf(n);
                v = i >= 0 ? m_Values[i] : default(T);
                return i >= 0;
            }

            public T this[string n]
            {
                set
                {
                    int i = m_Names.IndexOf(n);
                    if (i >= 0) m_Values[i] = value;
                    else { m_Names.Add(n); m_Values.Add(value); }
                }
            }

            public void Clear() { m_Names.Clear(); m_Values.Clear(); }

            public void CopyFrom(Table<T> o)
            {
                Clear();
                if (o == null) return;
                m_Names.AddRange(o.m_Names);
                m_Values.AddRange(o.m_Values);
            }
        }

        [SerializeField] public Table<Color> colors = new Table<Color>();
        [SerializeField] public Table<float> floats = new Table<float>();
        [SerializeField] public Table<Texture> textures = new Table<Texture>();
        [SerializeField] public Table<Vector4> vectors = new Table<Vector4>();

        public bool Has(string n) { return colors.ContainsKey(n) || floats.ContainsKey(n) || textures.ContainsKey(n) || vectors.ContainsKey(n); }
        public bool IsEmpty { get { return colors.Count == 0 && floats.Count == 0 && textures.Count == 0 && vectors.Count == 0; } }

        public void Clear() { colors.Clear(); floats.Clear(); textures.Clear(); vectors.Clear(); }

        public void CopyFrom(MiscPropertySet o)
        {
            if (o == null) { Clear(); return; }
            colors.CopyFrom(o.colors); floats.CopyFrom(o.floats); textures.CopyFrom(o.textures); vectors.CopyFrom(o.vectors);
        }
    }

    /// <summary>A material: a shader, a render queue, keywords and property values.</summary>
    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        [SerializeField] private int m_RenderQueue = -1;
        [SerializeField] private MiscPropertySet m_Props;
        [SerializeField] private List<string> m_Keywords;

        public Material() { }

        public Material(Shader shader) { m_Shader = shader; }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            m_Shader = source.m_Shader;
            m_RenderQueue = source.m_RenderQueue;
            Props.CopyFrom(source.Props);
            m_Keywords = new List<string>(source.Keywords);
        }

        private MiscPropertySet Props { get { return m_Props ?? (m_Props = new MiscPropertySet()); } }
        private List<string> Keywords { get { return m_Keywords ?? (m_Keywords = new List<string>()); } }

        public Shader shader
        {
            get { return m_Shader ?? (m_Shader = Shader.Find("Standard")); }
            set { m_Shader = value; }
        }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : shader.renderQueue; }
            set { m_RenderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Vector2 mainTextureOffset
        {
            get { var v = GetVector("_MainTex_ST"); return Props.vectors.ContainsKey("_MainTex_ST") ? new Vector2(v.z, v.w) : new Vector2(0f, 0f); }
            set { var s = mainTextureScale; SetVector("_MainTex_ST", new Vector4(s.x, s.y, value.x, value.y)); }
        }

        public Vector2 mainTextureScale
        {
            get { var v = GetVector("_MainTex_ST"); return Props.vectors.ContainsKey("_MainTex_ST") ? new Vector2(v.x, v.y) : new Vector2(1f, 1f); }
            set { var o = mainTextureOffset; SetVector("_MainTex_ST", new Vector4(value.x, value.y, o.x, o.y)); }
        }

        public string[] shaderKeywords
        {
            get { return Keywords.ToArray(); }
            set { Keywords.Clear(); if (value != null) foreach (var k in value) EnableKeyword(k); }
        }

        public void EnableKeyword(string keyword) { if (keyword != null && !Keywords.Contains(keyword)) Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return Keywords.Contains(keyword); }

        /// <summary>True for a property that was set, and for the main colour and texture.</summary>
        public bool HasProperty(string name) { return name == "_Color" || name == "_MainTex" || Props.Has(name); }
        public bool HasProperty(int nameID) { return HasProperty(Shader.IdToName(nameID)); }

        public void SetColor(string name, Color value) { Props.colors[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IdToName(nameID), value); }

        public Color GetColor(string name)
        {
            Color c;
            if (Props.colors.TryGetValue(name, out c)) return c;
            Vector4 v;
            if (Props.vectors.TryGetValue(name, out v)) return new Color(v.x, v.y, v.z, v.w);
            return name == "_Color" || name == "_BaseColor" ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f);
        }

        public Color GetColor(int nameID) { return GetColor(Shader.IdToName(nameID)); }

        public void SetFloat(string name, float value) { Props.floats[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IdToName(nameID), value); }
        public float GetFloat(string name) { float f; return Props.floats.TryGetValue(name, out f) ? f : 0f; }
        public float GetFloat(int nameID) { return GetFloat(Shader.IdToName(nameID)); }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetInteger(string name, int value) { SetFloat(name, value); }
        public void SetInteger(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInteger(string name) { return (int)GetFloat(name); }
        public int GetInteger(int nameID) { return (int)GetFloat(nameID); }

        public void SetTexture(string name, Texture value) { Props.textures[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IdToName(nameID), value); }
        public Texture GetTexture(string name) { Texture t; return Props.textures.TryGetValue(name, out t) ? t : null; }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IdToName(nameID)); }

        public void SetVector(string name, Vector4 value) { Props.vectors[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IdToName(nameID), value); }

        public Vector4 GetVector(string name)
        {
            Vector4 v;
            if (Props.vectors.TryGetValue(name, out v)) return v;
            Color c;
            if (Props.colors.TryGetValue(name, out c)) return new Vector4(c.r, c.g, c.b, c.a);
            return new Vector4(0f, 0f, 0f, 0f);
        }

        public Vector4 GetVector(int nameID) { return GetVector(Shader.IdToName(nameID)); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            Props.CopyFrom(mat.Props);
            m_Keywords = new List<string>(mat.Keywords);
        }
    }

    /// <summary>Per-renderer property overrides.</summary>
    public class MaterialPropertyBlock
    {
        internal readonly MiscPropertySet m_Props = new MiscPropertySet();

        public bool isEmpty { get { return m_Props.IsEmpty; } }
        public void Clear() { m_Props.Clear(); }

        public void SetColor(string name, Color value) { m_Props.colors[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IdToName(nameID), value); }
        public Color GetColor(string name) { Color c; return m_Props.colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f); }
        public Color GetColor(int nameID) { return GetColor(Shader.IdToName(nameID)); }
        public void SetFloat(string name, float value) { m_Props.floats[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IdToName(nameID), value); }
        public float GetFloat(string name) { float f; return m_Props.floats.TryGetValue(name, out f) ? f : 0f; }
        public float GetFloat(int nameID) { return GetFloat(Shader.IdToName(nameID)); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetTexture(string name, Texture value) { m_Props.textures[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IdToName(nameID), value); }
        public Texture GetTexture(string name) { Texture t; return m_Props.textures.TryGetValue(name, out t) ? t : null; }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IdToName(nameID)); }
        public void SetVector(string name, Vector4 value) { m_Props.vectors[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IdToName(nameID), value); }
        public Vector4 GetVector(string name) { Vector4 v; return m_Props.vectors.TryGetValue(name, out v) ? v : new Vector4(0f, 0f, 0f, 0f); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.IdToName(nameID)); }
        public bool HasProperty(string name) { return m_Props.Has(name); }
    }

    /// <summary>Mesh data: vertices, triangles, normals, uvs and bounds (recomputed when vertices are set).</summary>
    public class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private int[] m_Triangles = new int[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Vector2[] m_UV = new Vector2[0];
        [SerializeField] private Color[] m_Colors = new Color[0];
        [SerializeField] private Bounds m_Bounds;

        public Mesh() { }

        public Vector3[] vertices
        {
            get { return (Vector3[])(m_Vertices ?? new Vector3[0]).Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public int[] triangles
        {
            get { return (int[])(m_Triangles ?? new int[0]).Clone(); }
            set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])(m_Normals ?? new Vector3[0]).Clone(); }
            set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])(m_UV ?? new Vector2[0]).Clone(); }
            set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Color[] colors
        {
            get { return (Color[])(m_Colors ?? new Color[0]).Clone(); }
            set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
        }

        public int vertexCount { get { return m_Vertices != null ? m_Vertices.Length : 0; } }
        public int subMeshCount { get { return 1; } }
        public bool isReadable { get { return true; } }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices == null ? null : inVertices.ToArray(); }
        public void SetTriangles(int[] tris, int submesh) { triangles = tris; }
        public void SetTriangles(List<int> tris, int submesh) { triangles = tris == null ? null : tris.ToArray(); }

        public void RecalculateBounds()
        {
            if (m_Vertices == null || m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        public void RecalculateNormals() { }
        public void RecalculateTangents() { }
        public void MarkDynamic() { }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Triangles = new int[0]; m_Normals = new Vector3[0];
            m_UV = new Vector2[0]; m_Colors = new Color[0]; m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        internal Mesh Copy()
        {
            var m = new Mesh();
            m.name = name;
            m.m_Vertices = vertices; m.m_Triangles = triangles; m.m_Normals = normals; m.m_UV = uv; m.m_Colors = colors;
            m.m_Bounds = m_Bounds;
            return m;
        }
    }

    /// <summary>Holds the mesh a MeshRenderer draws; mesh gives an own copy of the shared one.</summary>
    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        [NonSerialized] private int m_InstancedId;

        // Instanced by this very component (a clone made by Instantiate copies the field but has another id).
        private bool Instanced { get { return m_InstancedId != 0 && m_InstancedId == GetInstanceID(); } set { m_InstancedId = value ? GetInstanceID() : 0; } }

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; Instanced = false; } }

        public Mesh mesh
        {
            get
            {
                if (!Instanced)
                {
                    m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
                    Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; Instanced = true; }
        }
    }

    /// <summary>
    /// A renderer: enabled flag, materials (material/materials give per-renderer copies of the shared ones on first
    /// use), property block, shadow and sorting settings, and world bounds.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingLayerID;
        [NonSerialized] private int m_InstancedId;

        // Instanced by this very component (a clone made by Instantiate copies the field but has another id).
        private bool Instanced { get { return m_InstancedId != 0 && m_InstancedId == GetInstanceID(); } set { m_InstancedId = value ? GetInstanceID() : 0; } }
        [NonSerialized] private MaterialPropertyBlock m_Block;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public bool isVisible { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

        private Material[] Mats { get { return m_Materials ?? (m_Materials = new Material[0]); } }

        public Material sharedMaterial
        {
            get { return Mats.Length > 0 ? Mats[0] : null; }
            set
            {
                if (Mats.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                Instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])Mats.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); Instanced = false; }
        }

        private void Instance()
        {
            if (Instanced) return;
            var mats = Mats;
            for (int i = 0; i < mats.Length; i++)
            {
                if (mats[i] == null) continue;
                var copy = new Material(mats[i]);
                copy.name = mats[i].name + " (Instance)";
                mats[i] = copy;
            }
            Instanced = true;
        }

        public Material material
        {
            get
            {
                Instance();
                if (Mats.Length == 0) m_Materials = new Material[1];
                if (m_Materials[0] == null) m_Materials[0] = new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
                return m_Materials[0];
            }
            set
            {
                if (Mats.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                Instanced = true;
            }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])Mats.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); Instanced = true; }
        }

        public ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            if (m_Block == null) m_Block = new MaterialPropertyBlock();
            m_Block.m_Props.CopyFrom(properties.m_Props);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { SetPropertyBlock(properties); }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null) return;
            dest.m_Props.CopyFrom(m_Block != null ? m_Block.m_Props : null);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) { GetPropertyBlock(dest); }

        public bool HasPropertyBlock() { return m_Block != null && !m_Block.isEmpty; }

        /// <summary>Local-space box of what is drawn (null when unknown).</summary>
        internal virtual Bounds? LocalBox() { return null; }

        /// <summary>World-space box: the local box's 8 corners through the transform; a point at the position when unknown.</summary>
        public Bounds bounds
        {
            get
            {
                var t = transform;
                if (t == null) return new Bounds(Vector3.zero, Vector3.zero);
                var box = LocalBox();
                if (box == null) return new Bounds(t.position, Vector3.zero);
                Vector3 mn, mx;
                MiscMath.WorldBox(t, box.Value.center, box.Value.size, out mn, out mx);
                return MiscMath.MakeBounds(mn, mx);
            }
        }

        public Bounds localBounds
        {
            get { var b = LocalBox(); return b ?? new Bounds(Vector3.zero, Vector3.zero); }
            set { SetLocalBounds(value); }
        }

        internal virtual void SetLocalBounds(Bounds b) { }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBox()
        {
            var mf = GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null) return mf.sharedMesh.bounds;
            return null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private Transform[] m_Bones = new Transform[0];
        [SerializeField] private Transform m_RootBone;
        [SerializeField] private bool m_UpdateWhenOffscreen;
        [SerializeField] private bool m_HasLocalBounds;
        [SerializeField] private Bounds m_LocalBounds;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public Transform[] bones { get { return m_Bones ?? new Transform[0]; } set { m_Bones = value; } }
        public Transform rootBone { get { return m_RootBone; } set { m_RootBone = value; } }
        public bool updateWhenOffscreen { get { return m_UpdateWhenOffscreen; } set { m_UpdateWhenOffscreen = value; } }

        internal override Bounds? LocalBox()
        {
            if (m_HasLocalBounds) return m_LocalBounds;
            if (m_Mesh != null) return m_Mesh.bounds;
            return null;
        }

        internal override void SetLocalBounds(Bounds b) { m_LocalBounds = b; m_HasLocalBounds = true; }

        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null || m_Mesh == null) return;
            mesh.vertices = m_Mesh.vertices;
            mesh.triangles = m_Mesh.triangles;
            mesh.bounds = m_Mesh.bounds;
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private bool m_FlipX;
        [SerializeField] private bool m_FlipY;
        [SerializeField] private Vector2 m_Size = new Vector2(1f, 1f);

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
        public bool flipY { get { return m_FlipY; } set { m_FlipY = value; } }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
    }

    /// <summary>A line through points (local or world space), kept as data.</summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private Color m_StartColor = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private Color m_EndColor = new Color(1f, 1f, 1f, 1f);

        private Vector3[] Pos { get { return m_Positions ?? (m_Positions = new Vector3[0]); } }

        public int positionCount
        {
            get { return Pos.Length; }
            set
            {
                var a = Pos;
                Array.Resize(ref a, Math.Max(0, value));
                m_Positions = a;
            }
        }

        public Vector3 GetPosition(int index) { return Pos[index]; }
        public void SetPosition(int index, Vector3 position) { Pos[index] = position; }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) return 0;
            int n = Math.Min(positions.Length, Pos.Length);
            Array.Copy(Pos, positions, n);
            return n;
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            if (positions.Length > Pos.Length) positionCount = positions.Length;
            Array.Copy(positions, Pos, positions.Length);
        }

        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
        public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
        public float widthMultiplier { get { return m_WidthMultiplier; } set { m_WidthMultiplier = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
    }

    /// <summary>Editor gizmo drawing: no-ops (the colour and matrix are kept).</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }
}
