// Stand-in for UnityEngine (the Unity engine): meshes, mesh filters and renderers.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Each mesh keeps its vertex data in arrays that are copied on every get and set, and keeps
    /// one index list per submesh; normals and bounds are computed from those lists. The filter and
    /// the renderers hand out their own copies on first access. Unlike in Unity, curve keys are
    /// shared objects and some mesh updates are left out, as noted where they occur.
    /// </summary>
    public struct BoneWeight
    {
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
        public float weight0;
        public float weight1;
        public float weight2;
        public float weight3;
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_UV = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private Bounds m_Bounds;
        internal Object owner;

        public Mesh() { }

        public int vertexCount { get { return m_Vertices.Length; } }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }

        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }

        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }

        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); } }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = m_Colors[i];
                }
                return result;
            }
            set
            {
                m_Colors = new Color[value == null ? 0 : value.Length];
                for (int i = 0; i < m_Colors.Length; i++)
                {
                    m_Colors[i] = value[i];
                }
            }
        }

        public BoneWeight[] boneWeights { get { return (BoneWeight[])m_BoneWeights.Clone(); } set { m_BoneWeights = value == null ? new BoneWeight[0] : (BoneWeight[])value.Clone(); } }

        public void GetBoneWeights(List<BoneWeight> outWeights) { outWeights.Clear(); outWeights.AddRange(m_BoneWeights); }

        public Matrix4x4[] bindposes { get { return (Matrix4x4[])m_Bindposes.Clone(); } set { m_Bindposes = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); } }

        public int[] triangles
        {
            get
            {
                List<int> result = new List<int>();
                for (int i = 0; i < m_SubMeshes.Count; i++)
                {
                    result.AddRange(m_SubMeshes[i]);
                }
                return result.ToArray();
            }
            set
            {
                m_SubMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() };
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count < value)
                {
                    m_SubMeshes.Add(new int[0]);
                }
                if (value >= 0 && m_SubMeshes.Count > value)
                {
                    m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
                }
            }
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_Colors = new Color[0];
            m_BoneWeights = new BoneWeight[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = new Bounds();
        }

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }

        public void GetVertices(List<Vector3> outVertices) { outVertices.Clear(); outVertices.AddRange(m_Vertices); }

        public void SetNormals(List<Vector3> inNormals) { m_Normals = inNormals.ToArray(); }

        /// <summary>
        /// Only channel 0 is kept: any other channel is dropped on set and reads back empty, while
        /// Unity stores the extra UV channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) m_UV = uvs.ToArray(); }

        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); if (channel == 0) uvs.AddRange(m_UV); }

        public void SetColors(List<Color> inColors) { m_Colors = inColors.ToArray(); }

        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }

        public void GetColors(List<Color32> outColors) { outColors.Clear(); outColors.AddRange(colors32); }

        public void SetTriangles(List<int> inTriangles, int submesh) { SetTriangles(inTriangles.ToArray(), submesh); }

        public void SetTriangles(int[] inTriangles, int submesh)
        {
            // Unity rejects a submesh index past the end and logs an error. Here the list grows to
            // fit instead. Indices are not checked against the vertex count, and bounds are not
            // recalculated, although Unity's SetTriangles does both by default.
            if (submesh >= m_SubMeshes.Count)
            {
                subMeshCount = submesh + 1;
            }
            m_SubMeshes[submesh] = (int[])inTriangles.Clone();
        }

        public void GetTriangles(List<int> outTriangles, int submesh) { outTriangles.Clear(); outTriangles.AddRange(m_SubMeshes[submesh]); }

        public void RecalculateNormals()
        {
            Vector3[] result = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                int[] tris = m_SubMeshes[s];
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = m_Vertices[tris[i]];
                    Vector3 faceNormal = Vector3.Cross(m_Vertices[tris[i + 1]] - a, m_Vertices[tris[i + 2]] - a);
                    result[tris[i]] += faceNormal;
                    result[tris[i + 1]] += faceNormal;
                    result[tris[i + 2]] += faceNormal;
                }
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }
            m_Normals = result;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Tangents are never computed, so this does nothing, where Unity builds them from the
        /// normals and UVs.
        /// </summary>
        public void RecalculateTangents() { }

        public void MarkDynamic() { }

        internal Mesh Copy()
        {
            Mesh copy = (Mesh)MemberwiseClone();
            copy.m_SubMeshes = new List<int[]>(m_SubMeshes);
            copy.owner = null;
            return copy;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public MeshFilter() { }

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_Mesh.owner = this;
                }
                else if (!ReferenceEquals(m_Mesh.owner, this))
                {
                    m_Mesh = m_Mesh.Copy();
                    m_Mesh.owner = this;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                if (value != null)
                {
                    value.owner = this;
                }
            }
        }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private Material[] m_Sources = new Material[0];
        [NoClone] private Material[] m_Instanced = new Material[0];

        public Renderer() { }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] all = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
                all[0] = value;
                sharedMaterials = all;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_Sources = (Material[])m_Materials.Clone();
                m_Instanced = new Material[m_Materials.Length];
            }
        }

        /// The renderer's own copy of the first material, made on first access.
        public Material material
        {
            get
            {
                Material[] all = materials;
                return all.Length > 0 ? all[0] : null;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                if (m_Instanced.Length != m_Materials.Length)
                {
                    m_Instanced = new Material[m_Materials.Length];
                }
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    if (ReferenceEquals(m_Sources[i], null))
                    {
                        continue;
                    }
                    if (!ReferenceEquals(m_Materials[i], m_Instanced[i]))
                    {
                        m_Materials[i] = new Material(m_Sources[i]);
                        m_Instanced[i] = m_Materials[i];
                    }
                }
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
        public MeshRenderer() { }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;
        public bool skinnedMotionVectors = true;

        public SkinnedMeshRenderer() { }

        public Bounds bounds
        {
            get
            {
                if (sharedMesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds local = sharedMesh.bounds;
                return transform.boundsToWorld(local.min, local.max);
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public AnimationCurve widthCurve = new AnimationCurve();

        public TrailRenderer() { }
    }

    /// <summary>
    /// This is a class here, but Unity's Keyframe is a struct, so a key taken from a curve here is
    /// the same object that the curve holds.
    /// </summary>
    public class Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        /// <summary>
        /// This is a plain field holding the caller's array. Unity's keys property returns and
        /// stores copies, so editing an element there leaves the curve unchanged unless the array
        /// is assigned back.
        /// </summary>
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }
}
