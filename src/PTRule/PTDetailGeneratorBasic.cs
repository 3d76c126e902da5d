/*
 * Fills every detail layer of a terrain from a fixed seed. A cell gets detailPerPatch instances
 * when its slope passes stepnessThreshold and a random draw passes that prototype's threshold;
 * otherwise it gets zero. OnInspectorUpdate, fed a terrain, keeps detailPrototypes one-for-one
 * with the terrain's detail prototypes and in their order. Generate indexes that list by layer, so
 * the sync must have run before generating. Validate gates Generate and leaves its reason in
 * message, and all the work is done in a single call with the rule's seed swapped into
 * UnityEngine.Random and the earlier seed set back afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PTRule
{
    [CreateAssetMenu(menuName = "Procedural Terrain Tool/Basic Details Generator")]
    public class PTDetailGeneratorBasic : ProceduralTerrainRule
    {
        /// <summary>
        /// Settings for one terrain detail prototype, tied to the terrain's entry through
        /// detailPrototype; the texture and prefab are copied from it only when dp is not null.
        /// </summary>
        [Serializable]
        public class TerrainDetailPrototype
        {
            public DetailPrototype detailPrototype;
            public Texture2D detailPrototypeTexture;
            public GameObject detailProtypeObject;
            /// <summary>
            /// A cell is filled only when Random.value is at or above this, so 0 fills every cell
            /// that passes the slope test and 0.5 fills about half of them.
            /// </summary>
            [Range(0, 1)]
            public float randomThreshold = 0.5f;

            public TerrainDetailPrototype(DetailPrototype dp, float randomThreshold)
            {
                detailPrototype = dp;
                this.randomThreshold = randomThreshold;
                if (dp != null)
                {
                    detailPrototypeTexture = dp.prototypeTexture;
                    detailProtypeObject = dp.prototype;
                }
            }
        }

        /// <summary>
        /// Must be above 0 for Validate to pass; the same seed and settings reproduce the same
        /// detail maps.
        /// </summary>
        public int randomSeed;
        /// <summary>
        /// Density written into each chosen cell; Validate rejects values at or below 0 and clamps
        /// anything above 16250.
        /// </summary>
        public int detailPerPatch = 32;
        /// <summary>
        /// Minimum slope, as returned by TerrainData.GetSteepness in degrees, that a cell needs
        /// before it can get any detail.
        /// </summary>
        public float stepnessThreshold = 1;
        public List<TerrainDetailPrototype> detailPrototypes = new List<TerrainDetailPrototype>();

        public PTDetailGeneratorBasic()
        {
        }

        public override void OnInspectorUpdate(Terrain terrain)
        {
            base.OnInspectorUpdate(terrain);

            if (terrain)
            {
                var existProtype = new List<DetailPrototype>(terrain.terrainData.detailPrototypes);

                // Resyncs when the counts differ or an entry is not at its prototype's terrain
                // index, then takes the terrain's order. New entries start at threshold 0, which
                // here means every passing cell is filled.
                if (detailPrototypes.Count != existProtype.Count || detailPrototypes.Exists(item => existProtype.IndexOf(item.detailPrototype) != detailPrototypes.IndexOf(item)))
                {
                    detailPrototypes.RemoveAll(item => !existProtype.Contains(item.detailPrototype));

                    foreach (var dp in existProtype)
                    {
                        if (detailPrototypes.Find(item => item.detailPrototype == dp) == null)
                        {
                            detailPrototypes.Add(new TerrainDetailPrototype(dp, 0f));
                        }
                    }
                    detailPrototypes.Sort((a, b) => existProtype.IndexOf(a.detailPrototype) - existProtype.IndexOf(b.detailPrototype));
                }
            }
        }

        /// <summary>
        /// Checks inputs in order and stops at the first failure with the reason in message; an
        /// oversized detailPerPatch is clamped and still passes, with message left as a warning.
        /// </summary>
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
            TerrainData terrainData = processingTerrain.terrainData;
            //Keep it cached
            int currentSeed = UnityEngine.Random.seed;

            //Just keep generation in sync
            UnityEngine.Random.seed = randomSeed;

            // Layer index c is also the index into detailPrototypes, so the list must already
            // match the terrain's prototype count and order.
            for (int c = 0; c < terrainData.detailPrototypes.Length; c++)
            {
                //detail
                int[,] detailMap = terrainData.GetDetailLayer(0, 0, terrainData.detailWidth, terrainData.detailHeight, c);

                for (int x = 0; x < terrainData.detailWidth; x++)
                    for (int y = 0; y < terrainData.detailHeight; y++)
                    {
                        // Ensure no detail left
                        detailMap[y, x] = 0;

                        // Stepness check
                        float stepness = terrainData.GetSteepness(((float)(x + 1) / terrainData.detailWidth), ((float)(y + 1) / terrainData.detailHeight));

                        if (stepness >= stepnessThreshold)
                        {
                            //Random it !
                            if (UnityEngine.Random.value >= detailPrototypes[c].randomThreshold)
                            {
                                // Can be placed
                                detailMap[y, x] = detailPerPatch;
                            }
                        }
                    }

                // The whole layer is rewritten, so any details from an earlier run on this layer
                // are replaced.
                terrainData.SetDetailLayer(0, 0, c, detailMap);
            }
            UnityEngine.Random.seed = currentSeed;
        }
    }
}
