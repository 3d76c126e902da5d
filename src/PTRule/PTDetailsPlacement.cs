/*
 * Places terrain details the way the basic generator does, but only on cells whose dominant splat
 * layer matches each prototype's chosen layer, and spreads the work over many updates. Generate
 * validates and stores a fresh coroutine, and each OnUpdate call advances it by one step, which
 * covers one detail-map column. StopGenerating drops the coroutine. The coroutine swaps in the
 * rule's seed and reports through currentProgress, writes each layer back only after all its
 * columns are done, and clears currentProgress at the end. OnInspectorUpdate must have aligned
 * detailPrototypes with the terrain's prototypes first, because the coroutine indexes the list by
 * layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PTRule
{
    [CreateAssetMenu(menuName = "Procedural Terrain Tool/Alphamap Details Generator")]
    public class PTDetailsPlacement : ProceduralTerrainRule
    {
        [Serializable]
        public class TerrainDetailPrototype
        {
            public DetailPrototype detailPrototype;
            public Texture2D detailPrototypeTexture;
            public GameObject detailProtypeObject;
            /// <summary>
            /// Clamped to -1..alphamapLayers at the start of each generation; any negative value
            /// skips the splat layer test.
            /// </summary>
            [Tooltip("Splat map index that the detail will be placed (-1 for anything)")]
            public int splashMapIndex;
            /// <summary>
            /// Placement needs Random.value at or below this, the reverse of the basic generator: 1
            /// fills every cell that passes the other tests, 0.5 about half, and 0 almost none.
            /// </summary>
            [Range(0, 1)]
            [Tooltip("Bigger value will result in more frequent")]
            public float randomThreshold = 0.5f;

            public TerrainDetailPrototype(DetailPrototype dp, float randomThreshold, int splashMapIndex)
            {
                detailPrototype = dp;
                this.randomThreshold = randomThreshold;
                if (dp != null)
                {
                    detailPrototypeTexture = dp.prototypeTexture;
                    detailProtypeObject = dp.prototype;
                }
                this.splashMapIndex = splashMapIndex;
            }
        }

        public int randomSeed;
        /// <summary>
        /// The generation in progress, advanced by OnUpdate; null when idle.
        /// </summary>
        private IEnumerator generationThread;
        public int detailPerPatch = 32;
        public float stepnessThreshold = 1;
        public List<TerrainDetailPrototype> detailPrototypes = new List<TerrainDetailPrototype>();

        public PTDetailsPlacement()
        {
        }

        public override void OnInspectorUpdate(Terrain terrain)
        {
            base.OnInspectorUpdate(terrain);
            if (terrain)
            {
                var existProtype = new List<DetailPrototype>(terrain.terrainData.detailPrototypes);

                // Resyncs when the counts differ or an entry is not at its prototype's terrain
                // index. Stale entries are dropped, new terrain prototypes are appended with
                // threshold 0 and any layer, and the list takes the terrain's order. Generation
                // indexes this list by the terrain's prototype index.
                if (detailPrototypes.Count != existProtype.Count || detailPrototypes.Exists(item => existProtype.IndexOf(item.detailPrototype) != detailPrototypes.IndexOf(item)))
                {
                    detailPrototypes.RemoveAll(item => !existProtype.Contains(item.detailPrototype));

                    foreach (var dp in existProtype)
                    {
                        if (detailPrototypes.Find(item => item.detailPrototype == dp) == null)
                        {
                            detailPrototypes.Add(new TerrainDetailPrototype(dp, 0f, -1));
                        }
                    }
                    detailPrototypes.Sort((a, b) => existProtype.IndexOf(a.detailPrototype) - existProtype.IndexOf(b.detailPrototype));
                }
            }
        }

        protected bool Validate()
        {
            var terrainData = processingTerrain ? processingTerrain.terrainData : null;

            message = string.Empty;

            //error checking
            if (!processingTerrain)
            {
                message = "No Terrain Defined.";
                return false;
            }

            if (!terrainData)
            {
                message = "Empty terrain, please create a terrain data and attach to this Terrain.";
                return false;
            }

            if (randomSeed <= 0)
            {
                message = "Random seed must be greater than 0.";
                return false;
            }

            // Is there anything to paint ?
            if (terrainData.detailPrototypes.Length <= 0)
            {
                message = "No detail to generate. Make sure there is at least one detail.";
                return false;
            }

            // Make sure density is correct
            if (detailPerPatch <= 0)
            {
                message = "Detail per patch has to be greater than 0.";
                return false;
            }

            int maxDetailPerPatch = 16250;
            if (detailPerPatch > maxDetailPerPatch)
            {
                message = "Too many detail per patch, clamping...";
                detailPerPatch = Mathf.Clamp(detailPerPatch, 1, maxDetailPerPatch);
            }

            return true;
        }

        public override void Generate()
        {
            if (!Validate())
            {
                return;
            }
            // Only creates the coroutine; no seed change, progress object or map work happens
            // until the first OnUpdate. Calling it again during a run replaces the old coroutine
            // and starts over.
            generationThread = GenerationCoroutine();
        }

        /// <summary>
        /// Walks every detail layer column by column, yielding after each column, so a layer with W
        /// columns takes W OnUpdate calls to finish.
        /// </summary>
        protected IEnumerator GenerationCoroutine()
        {
            // We will set the Unity random seed back to current when done
            int oldSeed = UnityEngine.Random.seed;
            UnityEngine.Random.seed = randomSeed;
            // A non-null currentProgress marks the run as in progress; it is cleared when the loop
            // ends or when StopGenerating is called.
            currentProgress = new Progress();
            TerrainData terrainData = processingTerrain.terrainData;

            int alphamapWidth = terrainData.alphamapWidth;
            int alphamapHeight = terrainData.alphamapHeight;

            float progress = 0;
            // Counts one step per cell per layer: 512 by 512 cells with two prototypes gives
            // 524288, so percentage reaches 0.5 as the first layer finishes.
            float totalProgress = terrainData.detailWidth * terrainData.detailHeight * terrainData.detailPrototypes.Length;

            for (int c = 0; c < terrainData.detailPrototypes.Length; c++)
            {
                // Written back into the list, so an out-of-range inspector value stays corrected
                // for later runs.
                detailPrototypes[c].splashMapIndex = Mathf.Clamp(detailPrototypes[c].splashMapIndex, -1, terrainData.alphamapLayers);

                //detail
                int[,] detailMap = terrainData.GetDetailLayer(0, 0, terrainData.detailWidth, terrainData.detailHeight, c);

                for (int x = 0; x < terrainData.detailWidth; x++)
                {
                    for (int y = 0; y < terrainData.detailHeight; y++)
                    {
                        // Ensure no detail left
                        detailMap[y, x] = 0;

                        // Stepness check
                        float stepness = terrainData.GetSteepness(((float)(x + 1) / terrainData.detailWidth), ((float)(y + 1) / terrainData.detailHeight));

                        //Relative coordinate
                        Vector2 remapping;
                        // Maps a detail cell to an alphamap cell. With 1024 detail columns and 512
                        // alphamap columns, x = 0 gives -1, which is clamped to 0; x = 511 gives
                        // 254.75, which rounds to 255; and x = 1023 gives 511.
                        remapping.x = Mathf.RoundToInt((x / (terrainData.detailWidth - 1f)) * alphamapWidth - 1);
                        remapping.y = Mathf.RoundToInt((y / (terrainData.detailHeight - 1f)) * alphamapHeight - 1);
                        // The clamp catches the -1 at the low edge and keeps both indices inside
                        // the alphamap.
                        remapping.x = Mathf.Clamp(remapping.x, 0, alphamapWidth - 1);
                        remapping.y = Mathf.Clamp(remapping.y, 0, alphamapHeight - 1);

                        // Get splash values
                        var alphaMap = terrainData.GetAlphamaps((int)remapping.x, (int)remapping.y, 1, 1);

                        if (stepness >= stepnessThreshold)
                        {
                            // Only cells that pass the slope test draw a random value, so changing
                            // stepnessThreshold shifts the random sequence for every later cell
                            // and layer.
                            if (UnityEngine.Random.value <= detailPrototypes[c].randomThreshold)
                            {
                                // Now, is the highest splashmap our desired index, or is any value
                                if (detailPrototypes[c].splashMapIndex < 0 || detailPrototypes[c].splashMapIndex == Utils.GetHighestSplashMap(terrainData, remapping))
                                {
                                    // Yes, we can place the detail here
                                    detailMap[y, x] = detailPerPatch;
                                }
                            }
                        }
                        progress++;

                        // Update progress
                        currentProgress.percentage = totalProgress != 0 ? (progress / totalProgress) : 0;
                        currentProgress.message = "Generating";
                    }
                    // OnUpdate ignores the yielded WaitForEndOfFrame and just calls MoveNext, so
                    // the pause lasts until the next OnUpdate call.
                    yield return new WaitForEndOfFrame();
                }

                // A layer reaches the terrain only here; stopping partway through a layer leaves
                // that layer untouched, while earlier layers keep their new contents.
                terrainData.SetDetailLayer(0, 0, c, detailMap);
            }
            UnityEngine.Random.seed = oldSeed;
            currentProgress = null;
        }

        /// <summary>
        /// Advances the stored coroutine one step per call and clears it once MoveNext returns
        /// false, which happens after the last layer is written and the seed is set back.
        /// </summary>
        public override void OnUpdate()
        {
            if (generationThread != null)
            {
                if (!generationThread.MoveNext())
                {
                    generationThread = null;
                }
            }
        }

        public override void StopGenerating()
        {
            // Abandons the coroutine without resuming it, so the current layer is never written,
            // then forces a full garbage collection.
            generationThread = null;
            currentProgress = null;
            GC.Collect();
        }
    }
}
