/*
 * Ties a Terrain on the same GameObject to one chunk of the ChunkManager's MapData, in edit mode
 * too. Setting ChunkIndex, directly or through either LoadChunk overload, reloads only when the
 * index changes. LoadChunk first destroys the objects spawned for the previous chunk. It then has
 * MapData write heights, details and trees into the terrain data, and keeps the instantiated
 * objects for the next cleanup. A static registry adds instances in Awake and removes them in
 * OnDestroy.
 */
using UnityEngine;

namespace OWTool
{
    [ExecuteInEditMode]
    [AddComponentMenu("OWTool/Chunk Instance")]
    public class ChunkInstance : BSObjectBehaviour
    {
        static System.Collections.Generic.List<ChunkInstance> allChunkInstances = new System.Collections.Generic.List<ChunkInstance>();
        public static ChunkInstance[] AllChunkInstances { get { return allChunkInstances.ToArray(); } }
        /// <summary>
        /// Stored as floats, but MapData casts each component to int when loading, so 1.7 selects
        /// chunk 1.
        /// </summary>
        [SerializeField] private Vector2 chunkIndex;
        public System.Collections.Generic.List<GameObject> spawnedObjects = new System.Collections.Generic.List<GameObject>();

        public Terrain terrain { get { return (Terrain)AcquireComponent(typeof(Terrain)); } }
        public TerrainData terrainData { get { return terrain ? terrain.terrainData : null; } }
        public Vector2 ChunkIndex {
            get { return chunkIndex; }
            set {
                if (chunkIndex == value)
                    return;
                chunkIndex = value;
                LoadChunk();
            }
        }

        public void CleanUp() {
            for (int i = 0; i < spawnedObjects.Count; i++) {
                // Edit mode uses DestroyImmediate because deferred Destroy is not allowed outside
                // play mode.
                if (!Application.isPlaying)
                    DestroyImmediate(spawnedObjects[i]);
                else
                    Destroy(spawnedObjects[i]);
            }
            spawnedObjects.Clear();
        }

        public void LoadChunk() {
            CleanUp();

            OWTool.MapData data = null;
            if (!ChunkManager.Instance) {
                Debug.Log("No " + typeof(ChunkManager).ToString() + " in scene. Disabling...");
                if (Application.isPlaying)
                    enabled = false;

                return;
            }
            data = ChunkManager.Instance.mapData;
            
            if (data && terrainData) {
                // transform.position is passed as the new pivot, so each spawned prefab is shifted
                // by its offset from the map's pivot.
                spawnedObjects.AddRange(data.LoadChunk(terrainData, ChunkIndex, transform.position));
            }
        }
        public void LoadChunk(Vector2 position) {
            ChunkIndex = position;
        }
        public void LoadChunk(int x, int y) {
            ChunkIndex = new Vector2(x, y);
        }

        private void Awake() {
            var comps = GetComponents<ChunkInstance>();
            if (comps.Length > 1) {
                Debug.LogError("Already have one instance of " + typeof(ChunkInstance).ToString() + " in this gameobject.");
                if (!Application.isPlaying)
                    DestroyImmediate(this);
                else
                    Destroy(this);

                return;
            }
            if (!allChunkInstances.Contains(this)) {
                allChunkInstances.Add(this);
            }
        }
        private void OnDestroy()
        {
            if (allChunkInstances.Contains(this)) {
                allChunkInstances.Remove(this);
            }
        }

    }
}
