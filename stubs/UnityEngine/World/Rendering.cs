// Stand-in for Unity's rendering objects (Renderer, Mesh, Material, Shader, Camera, Light, LODGroup, RenderSettings, Graphics): state only, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        BlendProbesAndSkybox = 2,
        Simple = 3
    }

    public enum CullMode
    {
        Off = 0,
        Front = 1,
        Back = 2
    }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Shader : Object
    {
        /// <summary>Shaders are assets and none are loaded; a shader object of the name is handed out, as the named placeholder.</summary>
        public static Shader Find(string name)
        {
            // Any name yields a new shader object, even one that names no shader; Unity's
            // Shader.Find returns null when it finds no shader of that name.
            return new Shader { name = name };
        }

        /// <summary>
        /// Empty here: nothing is compiled or prewarmed, whereas Unity warms up all shader variants
        /// so their first use does not stall.
        /// </summary>
        public static void WarmupAllShaders()
        {
        }
    }

    /// <summary>A material: a shader and its named properties (floats, colours, textures), kept in lists so copies are independent.</summary>
    public class Material : Object
    {
        public Shader shader;
        internal List<KeyValuePair<string, object>> m_Properties = new List<KeyValuePair<string, object>>();
        /// <summary>
        /// Fixed at 2000 for every material whatever its shader; in Unity a material that has not
        /// set its own queue reports the queue its shader declares.
        /// </summary>
        public int renderQueue = 2000;
        [NonSerialized] internal Renderer m_InstancedBy;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            m_Properties = new List<KeyValuePair<string, object>>(source.m_Properties);
            name = source.name;
        }

        internal Material()
        {
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        object Get(string propertyName)
        {
            foreach (var p in m_Properties)
            {
                if (p.Key == propertyName)
                {
                    return p.Value;
                }
            }
            return null;
        }

        void Set(string propertyName, object value)
        {
            for (int i = 0; i < m_Properties.Count; i++)
            {
                if (m_Properties[i].Key == propertyName)
                {
                    m_Properties[i] = new KeyValuePair<string, object>(propertyName, value);
                    return;
                }
            }
            m_Properties.Add(new KeyValuePair<string, object>(propertyName, value));
        }

        public void SetFloat(string propertyName, float value)
        {
            Set(propertyName, value);
        }

        public float GetFloat(string propertyName)
        {
            object v = Get(propertyName);
            return v is float ? (float)v : 0f;
        }

        public void SetColor(string propertyName, Color color)
        {
            Set(propertyName, color);
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            Set(propertyName, texture);
        }

        public Texture GetTexture(string propertyName)
        {
            return Get(propertyName) as Texture;
        }
    }

    /// <summary>Mesh data: vertices, uv, triangles per submesh, and bounds.</summary>
    public class Mesh : Object
    {
        internal Vector3[] m_Vertices = new Vector3[0];
        internal Vector2[] m_UV = new Vector2[0];
        internal List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        internal Bounds m_Bounds;
        internal List<string> m_BlendShapeNames = new List<string>();

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        /// <summary>All submeshes' indices together; setting it makes a single submesh.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in m_SubMeshes)
                {
                    all.AddRange(sub);
                }
                return all.ToArray();
            }
            set
            {
                // No index is checked and the bounds are left as they are; Unity rejects a
                // triangle array that refers to vertices beyond the vertex count, and recalculates
                // the bounds when triangles are assigned.
                m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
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

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])m_SubMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            m_SubMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
        }

        /// <summary>Index of the named blend shape, or -1 when the mesh has none of that name.</summary>
        public int GetBlendShapeIndex(string blendShapeName)
        {
            return m_BlendShapeNames.IndexOf(blendShapeName);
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
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            m_Bounds = b;
        }

        public void MarkDynamic()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>The filter's own mesh: the first read copies a shared mesh, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !m_OwnsMesh)
                {
                    sharedMesh = Instantiate(sharedMesh);
                    m_OwnsMesh = true;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                m_OwnsMesh = true;
            }
        }

        [NonSerialized] internal bool m_OwnsMesh;
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        internal Material[] m_Materials = new Material[0];
        [NonSerialized] internal bool m_MaterialsInstanced;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        /// <summary>This renderer's own materials: the first read copies the shared ones, as Unity does.</summary>
        public Material[] materials
        {
            get
            {
                InstanceMaterials();
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_MaterialsInstanced = true;
            }
        }

        public Material material
        {
            get
            {
                InstanceMaterials();
                return m_Materials.Length > 0 ? m_Materials[0] : null;
            }
            set
            {
                sharedMaterial = value;
                m_MaterialsInstanced = true;
            }
        }

        void InstanceMaterials()
        {
            for (int i = 0; i < m_Materials.Length; i++)
            {
                // A material another renderer instanced stays that renderer's own: this one takes a copy.
                Material m = m_Materials[i];
                if (m != null && (!m_MaterialsInstanced || (m.m_InstancedBy != null && m.m_InstancedBy != this)))
                {
                    Material copy = new Material(m);
                    copy.name = m.name + " (Instance)";
                    copy.m_InstancedBy = this;
                    m_Materials[i] = copy;
                }
            }
            m_MaterialsInstanced = true;
        }

        /// <summary>World-space bounds of what this renderer shows.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!LocalBounds(out local))
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Vector3 e = local.extents;
                Bounds b = new Bounds(transform.TransformPoint(local.center - e), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
                    b.Encapsulate(transform.TransformPoint(local.center + corner));
                }
                return b;
            }
        }

        internal virtual bool LocalBounds(out Bounds local)
        {
            local = new Bounds();
            return false;
        }

        /// <summary>True when enabled on an active object and inside the view of an enabled camera that draws its layer.</summary>
        public bool isVisible
        {
            get
            {
                // Computed on demand from the cameras' views; Unity's isVisible reports whether
                // the renderer was needed in rendering, so it is also true for shadow casting or
                // an editor scene view.
                if (!m_Enabled || !gameObject.activeInHierarchy)
                {
                    return false;
                }
                Bounds b = bounds;
                foreach (Camera cam in Camera.allCameras)
                {
                    if ((cam.cullingMask & (1 << gameObject.layer)) != 0 && cam.SeesBounds(b))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool LocalBounds(out Bounds local)
        {
            MeshFilter f = GetComponent<MeshFilter>();
            if (f != null && f.sharedMesh != null)
            {
                local = f.sharedMesh.bounds;
                return true;
            }
            local = new Bounds();
            return false;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;
        internal List<float> m_BlendShapeWeights = new List<float>();

        /// <summary>Weight (0..100) of the mesh's blend shape at that index.</summary>
        public void SetBlendShapeWeight(int index, float value)
        {
            if (sharedMesh == null || index < 0 || index >= sharedMesh.m_BlendShapeNames.Count)
            {
                return;
            }
            while (m_BlendShapeWeights.Count <= index)
            {
                m_BlendShapeWeights.Add(0f);
            }
            m_BlendShapeWeights[index] = value;
        }

        internal override bool LocalBounds(out Bounds local)
        {
            local = sharedMesh != null ? sharedMesh.bounds : new Bounds();
            return sharedMesh != null;
        }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Batching only changes how the objects are drawn; nothing is drawn here.</summary>
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }

    public static class Graphics
    {
        /// <summary>Nothing is drawn; the call is accepted.</summary>
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex)
        {
        }
    }

    public static class RenderSettings
    {
        public static float fogStartDistance = 0f;
        public static float fogEndDistance = 300f;
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    /// <summary>A camera: its view settings and the real projection between world, viewport and screen.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;
        public DepthTextureMode depthTextureMode = DepthTextureMode.None;
        public bool layerCullSpherical;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        internal float[] m_LayerCullDistances = new float[32];

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                {
                    if (c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        internal static Camera[] allCameras
        {
            // Internal in this stub, while Unity's Camera.allCameras is public.
            get { return FindObjectsOfType<Camera>(); }
        }

        /// <summary>A copy; assign the edited array back, as in Unity.</summary>
        public float[] layerCullDistances
        {
            get { return (float[])m_LayerCullDistances.Clone(); }
            set
            {
                m_LayerCullDistances = new float[32];
                if (value != null)
                {
                    Array.Copy(value, m_LayerCullDistances, Math.Min(32, value.Length));
                }
            }
        }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        public float aspect
        {
            get
            {
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
        }

        float TanHalfFov
        {
            get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
        }

        /// <summary>World point to viewport: x, y in 0..1 across the view, z the distance along the view direction.</summary>
        internal Vector3 WorldToViewportPoint(Vector3 position)
        {
            // Internal in this stub, though Unity's WorldToViewportPoint is public, and the
            // projection is always perspective, whereas a Unity camera can also be orthographic.
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = local.z;
            float h = (z != 0f ? z : 1e-6f) * TanHalfFov;
            return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float z = position.z;
            float h = z * TanHalfFov;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>A ray from the camera's position through the viewport point (x, y in 0..1).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 through = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
            return new Ray(transform.position, through - transform.position);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float vx = r.width > 0f ? (position.x - r.x) / r.width : 0f;
            float vy = r.height > 0f ? (position.y - r.y) / r.height : 0f;
            return ViewportToWorldPoint(new Vector3(vx, vy, position.z));
        }

        /// <summary>Whether a box lies (partly) in the view volume: its corners or centre between near and far and inside the frustum.</summary>
        internal bool SeesBounds(Bounds b)
        {
            Vector3 e = b.extents;
            for (int i = 0; i < 9; i++)
            {
                Vector3 p = i == 8 ? b.center : b.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
                Vector3 v = WorldToViewportPoint(p);
                if (v.z >= nearClipPlane && v.z <= farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f)
                {
                    return true;
                }
            }
            return b.Contains(transform.position);
        }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public LightShadows shadows = LightShadows.None;
        public int cullingMask = -1;

        /// <summary>Enabled lights of the type whose culling mask includes the layer.</summary>
        public static Light[] GetLights(LightType type, int layer)
        {
            List<Light> result = new List<Light>();
            foreach (Light l in FindObjectsOfType<Light>())
            {
                if (l.type == type && (l.cullingMask & (1 << layer)) != 0)
                {
                    result.Add(l);
                }
            }
            return result.ToArray();
        }
    }

    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        bool m_Enabled = true;
        internal LOD[] m_LODs = new LOD[0];

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public LOD[] GetLODs()
        {
            LOD[] copy = new LOD[m_LODs.Length];
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i] = new LOD(m_LODs[i].screenRelativeTransitionHeight, m_LODs[i].renderers != null ? (Renderer[])m_LODs[i].renderers.Clone() : new Renderer[0]);
            }
            return copy;
        }

        public void SetLODs(LOD[] lods)
        {
            m_LODs = lods != null ? (LOD[])lods.Clone() : new LOD[0];
        }
    }
}
