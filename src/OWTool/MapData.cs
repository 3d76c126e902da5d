using UnityEngine;
using System;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace OWTool
{
    [CreateAssetMenu(menuName = "Open World Tool/Map Data")]
    public class MapData : ScriptableObject
    {
        #region Implementation
        public TerrainData baseMapData;
        [SerializeField] private int chunkSize = 10000;
        public int detailResPerPatch = 8;
        public Vector3 pivot;
        public List<GameObject> singletonGameObjectPrefabs = new List<GameObject>();
        [HideInInspector] public string baseScene;
#if UNITY_EDITOR
        [HideInInspector] public bool keepBakeSplatMap;
        [HideInInspector] public bool keepBakeDetailMap;
        [HideInInspector] public bool keepBakeHeight;
        [HideInInspector] public bool keepBakeTree;
#endif
        [SerializeField] private int chunkPerRow = -1;
        [SerializeField] private Dictionary<Vector2, ChunkData> chunkMap = new Dictionary<Vector2, ChunkData>();
        [SerializeField] private List<ChunkData> allChunkData = new List<ChunkData>();
        #endregion

        #region Public Get Member
        public int ChunkSize { get { return chunkSize; } }
        public int ChunkCount { get { return chunkPerRow * chunkPerRow; } }// total of map chunk count 
        public int ChunkPerRow { get { return chunkPerRow; } }// count per row
        public int ChunkMapKeyCount { get { return chunkMap.Keys.Count; } }
        public int BakedChunksCount { get { return allChunkData.Count; } }
        #endregion

        #region implement edit
        public ChunkData[] GetAllChunkData() {
            allChunkData.RemoveAll((item) => item == null);
            return allChunkData.ToArray();
        }
        public ChunkData GetChunkData(Vector2 pos) {
            if (pos.x < 0 || pos.y < 0)
                throw new ArgumentException("Position index is not inside the grid");

            pos.x = Mathf.RoundToInt(pos.x);
            pos.y = Mathf.RoundToInt(pos.y);

            if (!chunkMap.ContainsKey(pos)) {
                var tmpData = allChunkData.Find((item)=> item.chunkPosition == pos);
                if (tmpData != null)
                    chunkMap.Add(pos, tmpData);
                else {
                    chunkMap.Add(pos, new ChunkData { chunkPosition = pos });
                    allChunkData.Add(chunkMap[pos]);
                }
            }
            else if (chunkMap[pos] == null) {
                var tmpData = allChunkData.Find((item) => item.chunkPosition == pos);
                if (tmpData != null)
                    chunkMap[pos] = tmpData;
                else {
                    chunkMap[pos] = new ChunkData { chunkPosition = pos };
                    allChunkData.Add(chunkMap[pos]);
                }
            }

            return chunkMap[pos];
        }
        public Vector2 GetChunkIndexFromOriginPos(Vector3 position) {
            Vector2 res = new Vector2();
            Vector3 dist = position - pivot;

            res.x = (int)(Mathf.Abs(dist.x) / chunkSize);
            res.y = (int)(Mathf.Abs(dist.z) / chunkSize);

            if ((res.x < ChunkPerRow) && (res.y < ChunkPerRow)) {
                Debug.Log(res + "/" + dist);
                return res;
            }
            return new Vector2(-1,-1);
        }

        /// <summary>
        /// Bake map into chunks of your choosen chunk size.
        /// </summary>
        /// <param name="chunkSize">A square side size for baked data to cut as a chunk</param>
        public void BakeMap(int chunkSize)
        {
            this.chunkSize = chunkSize;
            chunkPerRow = Mathf.CeilToInt(baseMapData.size.x / chunkSize);
            BakeChunksData();
            BakeTreeMap();
        }

        /// <summary>
        /// Bake data from base terrain data
        /// </summary>
        void BakeChunksData() {
            chunkMap.Clear();
            allChunkData.Clear();
            for (int row = 0; row < ChunkPerRow; row++) {
                for (int col = 0; col < ChunkPerRow; col++) {
                    ChunkData chunk = new ChunkData();
                    chunk.chunkPosition = new Vector2(col, row);

                    chunkMap.Add(chunk.chunkPosition, chunk);
                    allChunkData.Add(chunk);
                }
            }
        }

        void UpdateChunksMap() {
            chunkMap.Clear();
            for (int row = 0; row < ChunkPerRow; row++) {
                for (int col = 0; col < ChunkPerRow; col++) {
                    Vector2 chunkPos = new Vector2(col, row);
                    var chunk = allChunkData.Find((item)=> item.chunkPosition == chunkPos);
                    chunkMap.Add(chunkPos, chunk);
                }
            }
        }

        void BakeTreeMap() {
            var baseTrees = new List<TreeInstance>(baseMapData.treeInstances);
            chunkPerRow = Mathf.CeilToInt(baseMapData.size.x / chunkSize);
            float interval = chunkSize / baseMapData.size.x;
            for (int row = 0; row < chunkPerRow; row++) {
                for (int col = 0; col < chunkPerRow; col++) {
                    Vector2 key = new Vector2(col, row);
                    var trees = baseTrees.FindAll((item) => item.position.x >= (interval) * col && item.position.x < (interval) * (col + 1)
                                                         && item.position.z >= (interval) * row && item.position.z < (interval) * (row + 1));
                    var chunkData = GetChunkData(key);
                    chunkData.trees = trees;

                    //convert to normalize locataion
                    var min = new Vector3((col * chunkSize) / baseMapData.size.x, 0, (row * chunkSize) / baseMapData.size.z);
                    var max = new Vector3(((col + 1) * chunkSize) / baseMapData.size.x, 0, ((row + 1) * chunkSize) / baseMapData.size.z);

                    for (int i = 0; i < trees.Count; i++) {
                        Vector3 newpos = new Vector3();
                        newpos.x = Mathf.Abs(trees[i].position.x - min.x) / Mathf.Abs(max.x - min.x);
                        newpos.y = trees[i].position.y;
                        newpos.z = Mathf.Abs(trees[i].position.z - min.z) / Mathf.Abs(max.z - min.z);

                        TreeInstance t = trees[i];
                        t.position = newpos;
                        trees[i] = t;
                    }
                }
            }
        }

        /// <summary>
        /// Initialize addition setting for new terrain data to accept the chunk. Also remember to set the size of the terrain data if you want.
        /// </summary>
        /// <param name="otherData"></param>
        public void InitializeMap(TerrainData otherData) {
            if (!otherData)
                throw new NullReferenceException("No terrain data supplied.");
            if (baseMapData == otherData) {
                Debug.LogError("Cannot apply terrain data to self. Aborting...");
                return;
            }

            otherData.baseMapResolution = baseMapData.baseMapResolution;
            otherData.splatPrototypes = baseMapData.splatPrototypes;

            otherData.alphamapResolution = baseMapData.alphamapResolution;
            otherData.SetAlphamaps(0, 0, baseMapData.GetAlphamaps(0, 0, baseMapData.alphamapWidth, baseMapData.alphamapHeight));

            otherData.treePrototypes = baseMapData.treePrototypes;
            otherData.treeInstances = new TreeInstance[] { };
            float hmr = (baseMapData.heightmapResolution - 1);
            hmr /= chunkPerRow;
            hmr++;
            otherData.heightmapResolution = (int)hmr + 1;

            otherData.detailPrototypes = baseMapData.detailPrototypes;
            otherData.SetDetailResolution(baseMapData.detailResolution / chunkPerRow, detailResPerPatch);


            otherData.thickness = baseMapData.thickness;

            otherData.wavingGrassAmount = baseMapData.wavingGrassAmount;
            otherData.wavingGrassSpeed = baseMapData.wavingGrassSpeed;
            otherData.wavingGrassStrength = baseMapData.wavingGrassStrength;
            otherData.wavingGrassTint = baseMapData.wavingGrassTint;

            otherData.size = new Vector3(chunkSize, baseMapData.size.y, chunkSize);
        }

        public GameObject[] LoadChunk(Terrain terrain, int x, int y) {
            return LoadChunk(terrain.terrainData, x, y, pivot);
        }
        public GameObject[] LoadChunk(Terrain terrain, int x, int y, Vector3 newPivot) {
            return LoadChunk(terrain.terrainData, x, y, newPivot);
        }
        public GameObject[] LoadChunk(Terrain terrain, Vector2 chunkIndex) {
            return LoadChunk(terrain.terrainData, chunkIndex);
        }
        public GameObject[] LoadChunk(Terrain terrain,Vector2 chunkIndex, Vector3 newPivot) {
            return LoadChunk(terrain.terrainData, chunkIndex, newPivot);
        }
        public GameObject[] LoadChunk(TerrainData otherData, Vector2 chunkIndex) {
            return LoadChunk(otherData, (int)chunkIndex.x, (int)chunkIndex.y, pivot);
        }
        public GameObject[] LoadChunk(TerrainData otherData, Vector2 chunkIndex, Vector3 newPivot) {
            return LoadChunk(otherData,(int)chunkIndex.x, (int)chunkIndex.y, newPivot);
        }
        public GameObject[] LoadChunk(TerrainData otherData, int x, int y, Vector3 newPivot) {
            if (chunkMap.Count == 0) {
                UpdateChunksMap();
                BakeTreeMap();
            }
            if (!otherData)
                throw new NullReferenceException("No terrain data supplied.");
            if (baseMapData == otherData) {
                Debug.LogError("Cannot apply terrain data to self. Aborting...");
                return null;
            }
            if (chunkPerRow <= 0) {
                Debug.LogError("No baked data. Aborting....");
                return null;
            }

            Rect chunkArea;
            chunkArea = new Rect();
            float divider;

            #region Heightmap Implement
            divider = baseMapData.heightmapWidth / chunkPerRow;
            chunkArea.x = Mathf.RoundToInt(x * divider);
            chunkArea.y = Mathf.RoundToInt(y * divider);
            chunkArea.width = Mathf.RoundToInt(divider);
            chunkArea.height = Mathf.RoundToInt(divider);

            //Sliece some height to fix
            float[,] map = baseMapData.GetHeights((int)chunkArea.x, (int)chunkArea.y, (int)(chunkArea.width) + 1, (int)(chunkArea.height) + 1);

            otherData.SetHeights(0, 0, map);
            #endregion

            #region Detail Density Implement
            divider = baseMapData.detailResolution / chunkPerRow;
            chunkArea.x = Mathf.RoundToInt(x * divider);
            chunkArea.y = Mathf.RoundToInt(y * divider);
            chunkArea.width = Mathf.RoundToInt(divider);
            chunkArea.height = Mathf.RoundToInt(divider);

            int protoLength = baseMapData.detailPrototypes.Length;
            for (int i = 0; i < protoLength; i++) {
                var layerDetail = baseMapData.GetDetailLayer((int)chunkArea.x, (int)chunkArea.y, (int)(chunkArea.width), (int)(chunkArea.height), i);
                otherData.SetDetailLayer(0, 0, i, layerDetail);
            }
            #endregion

            ChunkData currData = GetChunkData(new Vector2(x, y));

            #region Tree Data
            {
                var currTreeLayout = currData.trees;
                otherData.treeInstances = currTreeLayout.ToArray();
            }
            #endregion

            #region Instantiate gameobject inside chunk
            List<GameObject> chunkInstantiatedObjects = new List<GameObject>() { };
            for (int i = 0; i < currData.prefabs.Count; i++) {
                var go = Instantiate(currData.prefabs[i]);
                chunkInstantiatedObjects.Add(go);
                Vector3 dist = newPivot - pivot;
                go.transform.position += dist;
            }
            #endregion

            return chunkInstantiatedObjects.ToArray();
        }
        #endregion

        #region Local Class
        [Serializable]
        public class ChunkData {
            public Vector2 chunkPosition;
            public List<TreeInstance> trees = new List<TreeInstance>();
            //NOTE: May no need actual prefab when runtime for moving object
            //      only need data but we are runtime loading too which mean can dynamic create it.
            public List<GameObject> prefabs = new List<GameObject>();
        }
        #endregion
    }
}
