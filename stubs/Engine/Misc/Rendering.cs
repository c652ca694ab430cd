// Stand-in for the Unity engine's rendering API without a renderer: UnityEngine.Light, RenderSettings,
// QualitySettings, Renderer/MeshRenderer/SkinnedMeshRenderer/LineRenderer, Mesh, MeshFilter, Material and
// Shader. Values set are kept and given back; renderer bounds come from the mesh bounds and the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps rendering state as plain values with nothing drawn. A Renderer holds one material
    /// array, and the shared accessors hand out and take in copies of that array. The first read of
    /// material or materials replaces each entry with a new Material copied from it, and the array
    /// is then marked as instanced. Materials keep their colours in a name-keyed property set,
    /// which copying duplicates. Renderer.bounds asks the subclass for a local box (the
    /// MeshFilter's mesh, the skinned mesh, or none) and maps it through the transform.
    /// </summary>
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }

    /// <summary>A light: its settings kept as values.</summary>
    public class Light : Behaviour
    {
        [SerializeField] private LightType m_Type = LightType.Point;
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_ShadowStrength = 1f;

        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = Math.Max(0f, value); } }
        public float shadowStrength { get { return m_ShadowStrength; } set { m_ShadowStrength = Mathf.Clamp01(value); } }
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
        }

        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
    }

    /// <summary>Quality levels: nothing is rendered here, so the level set changes nothing.</summary>
    public static class QualitySettings
    {
        public static void SetQualityLevel(int index) { }
    }

    /// <summary>A shader, identified by name.</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public Shader() { }

        /// <summary>The shader of that name (one instance per name).</summary>
        public static Shader Find(string name)
        {
            // Any non-null name yields a Shader here, created on first request, whereas Unity's
            // Shader.Find returns null for a name that matches no shader.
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
    }

    /// <summary>
    /// Named colour properties of a Material, kept in lists so that Instantiate copies them.
    /// </summary>
    [Serializable]
    internal class MiscPropertySet
    {
        [Serializable]
        internal class Table<T>
        {
            [SerializeField] private List<string> m_Names = new List<string>();
            [SerializeField] private List<T> m_Values = new List<T>();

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

        public void CopyFrom(MiscPropertySet o)
        {
            if (o == null) { colors.Clear(); return; }
            colors.CopyFrom(o.colors);
        }
    }

    /// <summary>A material: colour property values.</summary>
    public class Material : Object
    {
        [SerializeField] private MiscPropertySet m_Props;

        public Material() { }

        /// <summary>
        /// The shader argument is ignored in this stub, while Unity builds the material on that
        /// shader.
        /// </summary>
        public Material(Shader shader) { }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            Props.CopyFrom(source.Props);
        }

        private MiscPropertySet Props { get { return m_Props ?? (m_Props = new MiscPropertySet()); } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { Props.colors[name] = value; }

        public Color GetColor(string name)
        {
            Color c;
            if (Props.colors.TryGetValue(name, out c)) return c;
            return name == "_Color" || name == "_BaseColor" ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f);
        }
    }

    /// <summary>Mesh data: its bounds.</summary>
    public class Mesh : Object
    {
        [SerializeField] private Bounds m_Bounds;

        public Mesh() { }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
    }

    /// <summary>Holds the mesh a MeshRenderer draws.</summary>
    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    /// <summary>
    /// A renderer: enabled flag, materials (material/materials give per-renderer copies of the shared ones on first
    /// use) and world bounds.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [NonSerialized] private int m_InstancedId;

        // Instanced by this very component (a clone made by Instantiate copies the field but has another id).
        private bool Instanced { get { return m_InstancedId != 0 && m_InstancedId == GetInstanceID(); } set { m_InstancedId = value ? GetInstanceID() : 0; } }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        private Material[] Mats { get { return m_Materials ?? (m_Materials = new Material[0]); } }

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

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        internal override Bounds? LocalBox()
        {
            if (m_Mesh != null) return m_Mesh.bounds;
            return null;
        }
    }

    /// <summary>A line through points, kept as data.</summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];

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

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            if (positions.Length > Pos.Length) positionCount = positions.Length;
            Array.Copy(positions, Pos, positions.Length);
        }
    }
}
