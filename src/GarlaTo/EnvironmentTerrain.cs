/*
 * Extends EnvironmentParticle so that particle and sound settings on a Terrain follow the
 * splat-map layer chosen at a point. emitters holds one SplatMapSettings per alphamap layer,
 * matched by index. In the editor, Update resizes the list to the layer count and names each entry
 * after its texture; whenever the counts match, it updates every entry. GetSoundAt and
 * UpdateParticlePosition map a world position to alphamap coordinates and use the emitter at the
 * index Utils.GetHighestSplashMap returns. They fall back to the base class when there are no
 * layers or the index is negative.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace GarlaTo
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Terrain))]
    public class EnvironmentTerrain : EnvironmentParticle
    {
        /// <summary>
        /// Per-layer settings: the base emitter settings plus the walk sound and sounds applied
        /// while this layer is chosen.
        /// </summary>
        [Serializable]
        public class SplatMapSettings : EmitterSettings
        {
            public AudioClip defaultWalkSound;
            public EnvironmentSounds defaultSounds = new EnvironmentSounds();

        }

        public List<SplatMapSettings> emitters = new List<SplatMapSettings>();

        private Terrain terrain;

        public override EnvironmentSounds GetSoundAt(Vector3 position)
        {
            if (terrain.terrainData.alphamapLayers > 0)
            {
                var textureCoords = Utils.WorldPosToTerrain(terrain, position);
                int highestPriority = Utils.GetHighestSplashMap(terrain.terrainData, textureCoords);
                if (highestPriority >= 0)
                {
                    // Indexes emitters directly, relying on Update keeping one entry per layer.
                    return emitters[highestPriority].defaultSounds;
                }
            }
            return base.GetSoundAt(position);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            foreach (var item in emitters)
            {
                if (item.particleSystem)
                {
                    item.particleSystem.loop = false;
                }
            }
        }

        protected override void Update()
        {
            // The Terrain is fetched lazily; on the frame it is acquired only the base update
            // runs.
            if (!terrain)
            {
                terrain = AcquireComponent(typeof(Terrain)) as Terrain;
            }
            else
            {
                var terrainData = terrain.terrainData;

                // Entries update only when the counts match. During play a mismatch skips the
                // per-layer updates and leaves the list alone. In the editor, 3 layers with 5
                // entries trims to 3, and 3 layers with 1 entry adds 2.
                if (emitters.Count == terrainData.alphamapLayers)
                {
                    for (int i = 0; i < emitters.Count; i++)
                    {
                        var item = emitters[i];
                        if (!Application.isPlaying) item.name = terrainData.splatPrototypes[i].texture.name;
                        item.Update();
                    }
                }
                else if (!Application.isPlaying)
                {
                    while (emitters.Count > terrainData.alphamapLayers)
                    {
                        emitters.RemoveAt(emitters.Count - 1);
                    }
                    while (emitters.Count < terrainData.alphamapLayers)
                    {
                        emitters.Add(new SplatMapSettings());
                    }
                }
            }

            base.Update();
        }

        protected override void UpdateParticlePosition(Collider other)
        {
            if (terrain && terrain.terrainData && terrain.terrainData.alphamapLayers > 0)
            {
                var textureCoords = Utils.WorldPosToTerrain(terrain, other.transform.position);
                int highestPriority = Utils.GetHighestSplashMap(terrain.terrainData, textureCoords);
                if (highestPriority >= 0)
                {
                    // The chosen layer's emission settings and sounds are set before the base call
                    // uses them.
                    particleEmissionSettings = emitters[highestPriority];
                    
                    defaultWalkSound = emitters[highestPriority].defaultWalkSound;
                    defaultSounds = emitters[highestPriority].defaultSounds;
                }
            }
            base.UpdateParticlePosition(other);
        }
    }
}
