/*
 * Replaces a terrain's grass-billboard detail layers with particles on the attached ellipsoid
 * emitter, built once in Start. It sets the terrain's detail draw distance to zero so the terrain
 * stops drawing those details itself. It then walks every detail cell of each GrassBillboard
 * prototype, adds a particle at that cell's world position and height, and hands the whole list to
 * the emitter. Update does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Unity provided code for billboard detail system, adaptation may needed for different platform weaknesses !! Don't use this on mobile
/// Source: http://docs.unity3d.com/ScriptReference/TerrainData-detailPrototypes.html
/// </summary>
[RequireComponent(typeof(ParticleRenderer))]
[RequireComponent(typeof(EllipsoidParticleEmitter))]
public class BillboardDetails : MonoBehaviour
{
	public Terrain currentTerrain;
    EllipsoidParticleEmitter emitter;
    ParticleRenderer particleRenderer;
    
    public float range = 1000;
    public float density = 1;
    List<Particle> allParticles = new List<Particle>();

    void Start()
    {
        this.emitter = this.GetComponent<EllipsoidParticleEmitter>();
        this.particleRenderer = this.GetComponent<ParticleRenderer>();
		
		// With no terrain assigned, no detail setting is changed and no particles are given to the
		// emitter.
		if(currentTerrain)
		{
			currentTerrain.detailObjectDistance = 0;
			
	        TerrainData terrainData = currentTerrain.terrainData;
	        for (var dp = 0; dp < terrainData.detailPrototypes.Length; dp++)
	        {
	            // Only do the grass layers
	            if (terrainData.detailPrototypes[dp].renderMode != DetailRenderMode.GrassBillboard)
	                continue;
	
	            // Get the grass instances specified
	            int[,] grassInstances = terrainData.GetDetailLayer(0, 0, terrainData.detailWidth, terrainData.detailHeight, dp);
	            for (var z = 0; z < terrainData.detailHeight; z++)
	            {
	                for (var x = 0; x < terrainData.detailWidth; x++)
	                {
	                    // A cell gets one particle only when its instance count is between 1 and
	                    // density inclusive. With density 1, only cells holding exactly one
	                    // instance qualify, and empty or denser cells are skipped.
	                    if (grassInstances[z, x] <= density && grassInstances[z, x] > 0)
	                    {
	                        // x and z are scaled from detail cells to terrain units, and height
	                        // comes from mapping the cell onto heightmap indices with integer
	                        // division. For example, cell 256 of 512 with heightmap width 513
	                        // samples index 256*512/512 = 256. The terrain's world position is
	                        // then added.
	                        Vector3 particlePosition = currentTerrain.GetPosition();
	                        // Get the height
	                        particlePosition = new Vector3((float)x / terrainData.detailWidth * terrainData.size.x,
	                                                   terrainData.GetHeight(x * (terrainData.heightmapWidth - 1) / terrainData.detailWidth, z * (terrainData.heightmapHeight - 1) / terrainData.detailHeight),
	                                                   (float)z / terrainData.detailHeight * terrainData.size.z) + particlePosition;
	
	                        Particle newParticle = new Particle();
	                        newParticle.position = particlePosition;
	                        newParticle.startEnergy = 1000;
	                        allParticles.Add(newParticle);
	                    }
	                }
	            }
	        }
	        // The emitter is assigned once, after every grass layer has been gathered.
	        this.emitter.particles = allParticles.ToArray();
		}
    }
    void Update()
    {
        
    }
}
