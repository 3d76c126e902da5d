// Stand-in for Unity's Terrain, TerrainData (real height, alphamap, detail and tree arrays), their prototypes and TerrainCollider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DetailRenderMode
    {
        GrassBillboard = 0,
        VertexLit = 1,
        Grass = 2
    }

    [Serializable]
    public class DetailPrototype
    {
        public GameObject prototype;
        public Texture2D prototypeTexture;
        public DetailRenderMode renderMode = DetailRenderMode.Grass;
    }

    [Serializable]
    public class SplatPrototype
    {
        public Texture2D texture;
    }

    [Serializable]
    public class TreePrototype
    {
        public GameObject prefab;
    }

    /// <summary>A placed tree; position is normalised to the terrain (0..1 on each axis).</summary>
    public struct TreeInstance
    {
        public Vector3 position;
        public int prototypeIndex;
    }

    /// <summary>
    /// Terrain data with real arrays: heights [y, x] (0..1, times size.y for world height), alphamaps
    /// [y, x, layer] (one layer per splat prototype), one int[y, x] detail layer per detail prototype,
    /// and the tree instances.
    /// </summary>
    public class TerrainData : Object
    {
        internal float[,] m_Heights;
        internal int m_HeightmapResolution;
        internal Vector3 m_Size = new Vector3(1000f, 600f, 1000f);
        internal float[,,] m_Alphamaps;
        internal int m_AlphamapResolution = 512;
        internal SplatPrototype[] m_SplatPrototypes = new SplatPrototype[0];
        internal List<int[,]> m_DetailLayers = new List<int[,]>();
        internal int m_DetailResolution = 1024;
        internal int m_DetailResolutionPerPatch = 8;
        internal DetailPrototype[] m_DetailPrototypes = new DetailPrototype[0];
        internal TreePrototype[] m_TreePrototypes = new TreePrototype[0];
        internal TreeInstance[] m_TreeInstances = new TreeInstance[0];

        public int baseMapResolution = 1024;
        public float thickness = 1f;
        public float wavingGrassAmount = 0.5f;
        public float wavingGrassSpeed = 0.5f;
        public float wavingGrassStrength = 0.5f;
        public Color wavingGrassTint = new Color(0.7f, 0.6f, 0.5f, 1f);

        public TerrainData()
        {
            heightmapResolution = 33;
            m_Alphamaps = new float[m_AlphamapResolution, m_AlphamapResolution, 0];
        }

        // ---- heights ----

        /// <summary>Samples per side of the height map, one of 33, 65, ... 4097 (a power of two plus one); setting it clears the heights.</summary>
        public int heightmapResolution
        {
            get { return m_HeightmapResolution; }
            set
            {
                int cells = Mathf.Clamp(value, 33, 4097) - 1;
                int pow = 32;
                while (pow < 4096 && pow * 3 < cells * 2)
                {
                    pow *= 2;
                }
                m_HeightmapResolution = pow + 1;
                m_Heights = new float[m_HeightmapResolution, m_HeightmapResolution];
            }
        }

        public int heightmapWidth
        {
            get { return m_HeightmapResolution; }
        }

        public int heightmapHeight
        {
            get { return m_HeightmapResolution; }
        }

        /// <summary>World size of the terrain: x and z the extent, y the height that a height of 1 reaches.</summary>
        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            CheckRect(xBase, yBase, width, height, m_HeightmapResolution, m_HeightmapResolution);
            float[,] result = new float[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result[y, x] = m_Heights[yBase + y, xBase + x];
                }
            }
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            int h = heights.GetLength(0);
            int w = heights.GetLength(1);
            CheckRect(xBase, yBase, w, h, m_HeightmapResolution, m_HeightmapResolution);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    m_Heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
                }
            }
        }

        /// <summary>Same as SetHeights; there is no level-of-detail data to delay.</summary>
        public void SetHeightsDelayLOD(int xBase, int yBase, float[,] heights)
        {
            SetHeights(xBase, yBase, heights);
        }

        /// <summary>World height (above the terrain's position) at a height-map sample.</summary>
        public float GetHeight(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_HeightmapResolution - 1);
            y = Mathf.Clamp(y, 0, m_HeightmapResolution - 1);
            return m_Heights[y, x] * m_Size.y;
        }

        /// <summary>Bilinear world height at normalised coordinates (0..1).</summary>
        internal float GetInterpolatedHeight(float x, float y)
        {
            // Internal in this stub, while Unity's TerrainData.GetInterpolatedHeight is public.
            float fx = Mathf.Clamp01(x) * (m_HeightmapResolution - 1);
            float fy = Mathf.Clamp01(y) * (m_HeightmapResolution - 1);
            int x0 = Mathf.Min((int)fx, m_HeightmapResolution - 2);
            int y0 = Mathf.Min((int)fy, m_HeightmapResolution - 2);
            float tx = fx - x0;
            float ty = fy - y0;
            float a = Mathf.Lerp(m_Heights[y0, x0], m_Heights[y0, x0 + 1], tx);
            float b = Mathf.Lerp(m_Heights[y0 + 1, x0], m_Heights[y0 + 1, x0 + 1], tx);
            return Mathf.Lerp(a, b, ty) * m_Size.y;
        }

        /// <summary>Surface normal at normalised coordinates, from the height slope around the point.</summary>
        internal Vector3 InterpolatedNormal(float x, float y)
        {
            // Internal and named InterpolatedNormal here; Unity exposes this as the public
            // TerrainData.GetInterpolatedNormal.
            float cellX = 1f / (m_HeightmapResolution - 1);
            float cellY = 1f / (m_HeightmapResolution - 1);
            float dx = (GetInterpolatedHeight(x + cellX, y) - GetInterpolatedHeight(x - cellX, y)) / (2f * cellX * m_Size.x);
            float dz = (GetInterpolatedHeight(x, y + cellY) - GetInterpolatedHeight(x, y - cellY)) / (2f * cellY * m_Size.z);
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        /// <summary>Slope in degrees (0 flat, 90 vertical) at normalised coordinates.</summary>
        public float GetSteepness(float x, float y)
        {
            return Vector3.Angle(Vector3.up, InterpolatedNormal(x, y));
        }

        // ---- alphamaps (splat layers) ----

        public int alphamapResolution
        {
            get { return m_AlphamapResolution; }
            set
            {
                m_AlphamapResolution = Mathf.Clamp(value, 16, 2048);
                ResizeAlphamaps();
            }
        }

        public int alphamapWidth
        {
            get { return m_AlphamapResolution; }
        }

        public int alphamapHeight
        {
            get { return m_AlphamapResolution; }
        }

        public int alphamapLayers
        {
            get { return m_SplatPrototypes.Length; }
        }

        /// <summary>Setting the prototypes sets the number of alphamap layers; kept layers keep their weights and a first layer starts fully painted.</summary>
        public SplatPrototype[] splatPrototypes
        {
            get { return (SplatPrototype[])m_SplatPrototypes.Clone(); }
            set
            {
                m_SplatPrototypes = value != null ? (SplatPrototype[])value.Clone() : new SplatPrototype[0];
                ResizeAlphamaps();
            }
        }

        void ResizeAlphamaps()
        {
            int res = m_AlphamapResolution;
            int layers = m_SplatPrototypes.Length;
            float[,,] old = m_Alphamaps;
            float[,,] maps = new float[res, res, layers];
            bool keep = old != null && old.GetLength(0) == res;
            int oldLayers = old != null ? old.GetLength(2) : 0;
            for (int y = 0; y < res; y++)
            {
                for (int x = 0; x < res; x++)
                {
                    for (int l = 0; l < layers; l++)
                    {
                        if (keep && l < oldLayers)
                        {
                            maps[y, x, l] = old[y, x, l];
                        }
                        else if (l == 0)
                        {
                            maps[y, x, l] = 1f;
                        }
                    }
                }
            }
            m_Alphamaps = maps;
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            CheckRect(x, y, width, height, m_AlphamapResolution, m_AlphamapResolution);
            int layers = m_Alphamaps.GetLength(2);
            float[,,] result = new float[height, width, layers];
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int l = 0; l < layers; l++)
                    {
                        result[j, i, l] = m_Alphamaps[y + j, x + i, l];
                    }
                }
            }
            return result;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int h = map.GetLength(0);
            int w = map.GetLength(1);
            if (map.GetLength(2) != m_Alphamaps.GetLength(2))
            {
                throw new ArgumentException("Float array size does not match the number of alphamap layers.");
            }
            CheckRect(x, y, w, h, m_AlphamapResolution, m_AlphamapResolution);
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    for (int l = 0; l < map.GetLength(2); l++)
                    {
                        m_Alphamaps[y + j, x + i, l] = map[j, i, l];
                    }
                }
            }
        }

        // ---- detail layers ----

        public int detailWidth
        {
            get { return m_DetailResolution; }
        }

        public int detailHeight
        {
            get { return m_DetailResolution; }
        }

        public int detailResolution
        {
            get { return m_DetailResolution; }
        }

        /// <summary>Sets the detail map size; the detail layers are cleared.</summary>
        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            m_DetailResolution = Mathf.Clamp(detailResolution, 0, 4048);
            m_DetailResolutionPerPatch = Mathf.Clamp(resolutionPerPatch, 8, 128);
            for (int i = 0; i < m_DetailLayers.Count; i++)
            {
                m_DetailLayers[i] = null;
            }
        }

        /// <summary>Setting the prototypes sets the number of detail layers; kept layers keep their counts.</summary>
        public DetailPrototype[] detailPrototypes
        {
            get { return (DetailPrototype[])m_DetailPrototypes.Clone(); }
            set
            {
                m_DetailPrototypes = value != null ? (DetailPrototype[])value.Clone() : new DetailPrototype[0];
                while (m_DetailLayers.Count < m_DetailPrototypes.Length)
                {
                    m_DetailLayers.Add(null);
                }
                if (m_DetailLayers.Count > m_DetailPrototypes.Length)
                {
                    m_DetailLayers.RemoveRange(m_DetailPrototypes.Length, m_DetailLayers.Count - m_DetailPrototypes.Length);
                }
            }
        }

        /// <summary>The layer's counts, allocated on first use (all zero) so unused layers cost nothing.</summary>
        int[,] DetailLayer(int layer)
        {
            if (layer < 0 || layer >= m_DetailLayers.Count)
            {
                throw new ArgumentException("Invalid detail layer index " + layer);
            }
            if (m_DetailLayers[layer] == null)
            {
                m_DetailLayers[layer] = new int[m_DetailResolution, m_DetailResolution];
            }
            return m_DetailLayers[layer];
        }

        bool InDetailMap(int x, int y)
        {
            return x >= 0 && y >= 0 && x < m_DetailResolution && y < m_DetailResolution;
        }

        /// <summary>Cells of the rectangle outside the detail map read as 0.</summary>
        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            int[,] src = DetailLayer(layer);
            int[,] result = new int[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result[y, x] = InDetailMap(xBase + x, yBase + y) ? src[yBase + y, xBase + x] : 0;
                }
            }
            return result;
        }

        /// <summary>Cells that fall outside the detail map are left out.</summary>
        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            int h = details.GetLength(0);
            int w = details.GetLength(1);
            int[,] dst = DetailLayer(layer);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    if (InDetailMap(xBase + x, yBase + y))
                    {
                        dst[yBase + y, xBase + x] = Mathf.Clamp(details[y, x], 0, 16);
                    }
                }
            }
        }

        // ---- trees ----

        public TreePrototype[] treePrototypes
        {
            get { return (TreePrototype[])m_TreePrototypes.Clone(); }
            set { m_TreePrototypes = value != null ? (TreePrototype[])value.Clone() : new TreePrototype[0]; }
        }

        public TreeInstance[] treeInstances
        {
            get { return (TreeInstance[])m_TreeInstances.Clone(); }
            set { m_TreeInstances = value != null ? (TreeInstance[])value.Clone() : new TreeInstance[0]; }
        }

        public int treeInstanceCount
        {
            get { return m_TreeInstances.Length; }
        }

        static void CheckRect(int x, int y, int w, int h, int maxW, int maxH)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > maxW || y + h > maxH)
            {
                throw new ArgumentException("Trying to access out-of-bounds terrain data: (" + x + ", " + y + ", " + w + ", " + h + ") in " + maxW + " x " + maxH);
            }
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public float treeBillboardDistance = 50f;
        public bool drawTreesAndFoliage = true;
        public float detailObjectDistance = 80f;

        /// <summary>The first enabled terrain on an active object.</summary>
        public static Terrain activeTerrain
        {
            get
            {
                Terrain[] all = activeTerrains;
                return all.Length > 0 ? all[0] : null;
            }
        }

        public static Terrain[] activeTerrains
        {
            get { return FindObjectsOfType<Terrain>(); }
        }

        /// <summary>Heights set with SetHeightsDelayLOD are already in place; there is no level-of-detail data to rebuild.</summary>
        public void ApplyDelayedHeightmapModification()
        {
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }
    }

    /// <summary>A collider shaped by a TerrainData's heights, placed at the object's position (the terrain corner).</summary>
    public class TerrainCollider : Collider
    {
        public TerrainData terrainData;

        internal override Bounds ComputeBounds()
        {
            Vector3 size = terrainData != null ? terrainData.size : Vector3.zero;
            Bounds b = new Bounds();
            b.SetMinMax(transform.position, transform.position + size);
            return b;
        }

        /// <summary>World height of the surface at (x, z), or false outside the terrain.</summary>
        internal bool SurfaceAt(float x, float z, out float height, out Vector3 normal)
        {
            height = 0f;
            normal = Vector3.up;
            if (terrainData == null)
            {
                return false;
            }
            Vector3 size = terrainData.size;
            Vector3 p = transform.position;
            float u = size.x != 0f ? (x - p.x) / size.x : -1f;
            float v = size.z != 0f ? (z - p.z) / size.z : -1f;
            if (u < 0f || u > 1f || v < 0f || v > 1f)
            {
                return false;
            }
            height = p.y + terrainData.GetInterpolatedHeight(u, v);
            normal = terrainData.InterpolatedNormal(u, v);
            return true;
        }

        /// <summary>Marches the ray over the height field in steps of half a cell and refines the crossing by halving.</summary>
        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.up;
            if (terrainData == null)
            {
                return false;
            }
            Bounds b = bounds;
            b.Expand(radius * 2f);
            float tStart = 0f;
            float tEnd;
            if (!b.Contains(origin))
            {
                Vector3 n;
                if (!Physics.RayBox(b, origin, dir, out tStart, out n))
                {
                    return false;
                }
            }
            Vector3 size = terrainData.size;
            float cell = Mathf.Min(size.x, size.z) / Mathf.Max(1, terrainData.heightmapResolution - 1);
            float step = Mathf.Max(cell * 0.5f, 0.01f);
            tEnd = tStart + b.size.magnitude;
            float h;
            Vector3 nrm;
            Vector3 start = origin + dir * tStart;
            if (SurfaceAt(start.x, start.z, out h, out nrm) && start.y - radius <= h)
            {
                if (tStart == 0f)
                {
                    return false;
                }
            }
            float prev = tStart;
            for (float t = tStart; t <= tEnd + step; t += step)
            {
                Vector3 q = origin + dir * t;
                if (SurfaceAt(q.x, q.z, out h, out nrm) && q.y - radius <= h)
                {
                    float lo = prev;
                    float hi = t;
                    for (int i = 0; i < 16; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        Vector3 m = origin + dir * mid;
                        if (SurfaceAt(m.x, m.z, out h, out nrm) && m.y - radius <= h)
                        {
                            hi = mid;
                        }
                        else
                        {
                            lo = mid;
                        }
                    }
                    Vector3 hit = origin + dir * hi;
                    SurfaceAt(hit.x, hit.z, out h, out nrm);
                    distance = hi;
                    normal = nrm;
                    return true;
                }
                prev = t;
            }
            return false;
        }

        /// <summary>Overlaps when the sphere reaches down to (or is below) the surface within the terrain's extent.</summary>
        internal override bool OverlapsSphere(Vector3 center, float radius)
        {
            Bounds b = bounds;
            Vector3 c = new Vector3(Mathf.Clamp(center.x, b.min.x, b.max.x), center.y, Mathf.Clamp(center.z, b.min.z, b.max.z));
            float d2 = (c - center).sqrMagnitude;
            float h;
            Vector3 n;
            if (d2 > radius * radius || !SurfaceAt(c.x, c.z, out h, out n))
            {
                return false;
            }
            return center.y - Mathf.Sqrt(radius * radius - d2) <= h;
        }
    }
}
