/*
 * Animates a mesh appearing or disappearing triangle by triangle at play time. Start keeps an
 * untouched copy of the mesh and gives the renderer a second, dynamic copy. Each frame, Update
 * moves a triangle counter by buildRate per second and rebuilds the shown copy from the first
 * currentTris triangles of the untouched one. The override material shows while building, and the
 * original materials return once the full mesh is restored. A percent-based rate requested before
 * Start is stored, and Update applies it.
 */
using UnityEngine;
using System.Collections.Generic;
[ExecuteInEditMode]
public class MeshBuilder : MonoBehaviour
{
	public Material overrideMaterial;

	public bool startFromZero = true;
	public int outBuildRate;
	public float percentage;
	public float startBuildPercent;
	public int startBuildRate;

	private Material[] originalMaterials;
	private Mesh originalMesh, mesh;
	private MeshFilter meshFilter;
	private SkinnedMeshRenderer skinnedRenderer;
	private int submesh = -1;
	private int buildRate = 0;
	private float buildPercent = 0;
	private int currentVert = 0;
	private int currentTris = 0;
	private Mesh removedMesh;

	void Start()
	{
		if (Application.isPlaying)
		{
			meshFilter = GetComponent<MeshFilter>();
			skinnedRenderer = GetComponent<SkinnedMeshRenderer>();

			if (meshFilter)
			{
				// One clone stays pristine as the source for every rebuild, and the other is
				// edited and shown, so edits land on a copy rather than the shared asset.
				originalMesh = Instantiate(meshFilter.sharedMesh) as Mesh;
				mesh = Instantiate(meshFilter.sharedMesh) as Mesh;
				mesh.MarkDynamic();
				meshFilter.sharedMesh = mesh;
				originalMaterials = gameObject.GetComponent<MeshRenderer>().sharedMaterials;
			}
			if (skinnedRenderer)
			{
				originalMesh = Instantiate(skinnedRenderer.sharedMesh) as Mesh;
				mesh = Instantiate(skinnedRenderer.sharedMesh) as Mesh;
				mesh.MarkDynamic();
				skinnedRenderer.sharedMesh = mesh;
				originalMaterials = skinnedRenderer.sharedMaterials;
			}
			if (originalMesh)
			{
				// currentTris starts at the full triangle count, so the mesh begins fully built
				// unless startFromZero or a start rate changes it.
				submesh = mesh.subMeshCount-1;
				currentTris = mesh.triangles.Length / 3;
			}


			if (startFromZero)
            {
				StartFromZero();
			}
			if (startBuildPercent > 0)
				StartBuildByPercent(startBuildPercent);
			if (startBuildRate > 0)
				StartBuild(startBuildRate);
		}
	}

	public void ResetMesh()
	{
		if (!originalMesh) { return; }

		mesh = Instantiate(originalMesh) as Mesh;
		if (meshFilter)
        {
			meshFilter.sharedMesh = mesh;
		}

		if (skinnedRenderer)
		{
			skinnedRenderer.sharedMesh = mesh;
		}


		mesh.MarkDynamic();
	}

	public void StartBuildByPercent(float percent)
	{
		if (Mathf.Abs(percent) > 100) { return; }
		if (!originalMesh)
        {
			buildPercent = percent;
            return;
        }
			
		// The rate is the triangle count times percent, in triangles per second: 1200 triangles at
		// 0.5 give 600 per second, a two-second build. A result that rounds to 0 becomes 1 for a
		// positive percent and -1 otherwise.
		buildRate = Mathf.RoundToInt(originalMesh.triangles.Length / 3f * percent);
		buildPercent = 0;
		if (buildRate == 0)
			if (percent > 0)
				buildRate = 1;
			else
				buildRate = -1;
	}



	public void StartFromZero()
	{
		currentTris = 0;
		// Three zero indices form one degenerate triangle, so nothing is drawn.
		mesh.triangles = new int[3];
		ApplyOverrideMaterial();
	}

	public void StartBuild(int buildRate)
	{
		this.buildRate = buildRate;
	}

	public void StopBuild()
	{
		buildRate = 0;
	}

	public GameObject GetRemovedObject()
	{
		if (buildRate >= 0 || submesh == -1) { return null; }
		if (!removedMesh) { return null; }
		if (removedMesh.triangles.Length == 0) { return null; }

		GameObject g = new GameObject();
		removedMesh.name = "Popped Mesh";
		g.name = "Popped Obj";
		g.AddComponent<MeshFilter>().mesh = removedMesh;
		MeshRenderer r = g.AddComponent<MeshRenderer>();

        if (!overrideMaterial)
        {
            if (meshFilter)
            {
                r.material = GetComponent<MeshRenderer>().materials[0];
            }
            if (skinnedRenderer)
            {
                r.material = skinnedRenderer.materials[0];
            }
        }
        else
        {
            r.material = overrideMaterial;
        }

        return g;
	}

	void ApplyOverrideMaterial()
    {
        if (overrideMaterial != null)
        {
            if (meshFilter)
            {
                gameObject.GetComponent<MeshRenderer>().materials = new Material[] { overrideMaterial };
            }
            else if (skinnedRenderer)
            {
                skinnedRenderer.materials = new Material[] { overrideMaterial };
            }
        }
	}

	void ResetMaterials()
    {
		if (meshFilter)
		{
			gameObject.GetComponent<MeshRenderer>().materials = originalMaterials;
		}
		else if (skinnedRenderer)
		{
			skinnedRenderer.materials = originalMaterials;
		}
	}
	void Update()
	{

		if (Application.isPlaying)
		{
			outBuildRate = buildRate;
			// The fraction of the original triangle count that currentTris has reached.
			percentage = (float)currentTris / ((float)originalMesh.triangles.Length / 3);
			if (buildRate != 0)
			{
                int before = currentTris;
				// At 600 per second and 0.016 s the step is 10 triangles. At 30 per second it
				// rounds to 0, so a step of one triangle in the rate's direction is forced
				// instead.
				currentTris += Mathf.RoundToInt(buildRate * Time.deltaTime);
				if (currentTris == before)
					currentTris += buildRate / Mathf.Abs(buildRate);
				// The counter keeps moving while the renderer is hidden, and the mesh catches up
				// on the first visible frame.
				if (GetComponent<Renderer>().isVisible)
				{
					if (currentTris * 3 >= originalMesh.triangles.Length)
					{					//finished
						currentTris = originalMesh.triangles.Length / 3;
						mesh.vertices = originalMesh.vertices;
						mesh.triangles = originalMesh.triangles;
						// The submesh count and each submesh's triangles are restored so they line
						// up with the original material slots again.
						mesh.subMeshCount = originalMesh.subMeshCount;
						for (int i = 0; i < mesh.subMeshCount; i++)
						{
							mesh.SetTriangles(originalMesh.GetTriangles(i), i);
						}
						ResetMaterials();
						buildRate = 0;
					}
					else if (currentTris <= 0)
					{ //finished
						currentTris = 0;
						mesh.triangles = new int[3];
						ApplyOverrideMaterial();
						buildRate = 0;
					}
					else
					{
						var newListTris = new List<int>(originalMesh.triangles);
						// Keeps only the first currentTris triangles: with 1200 triangles and
						// currentTris at 300, the first 900 of 3600 indices remain.
						newListTris.RemoveRange(currentTris * 3, originalMesh.triangles.Length - currentTris*3);

						if (newListTris.Count > 0 && newListTris.Count % 3 == 0)
						{
							mesh.triangles = newListTris.ToArray();
						}
						else
						{
							Debug.LogWarning(newListTris.Count);
						}

						ApplyOverrideMaterial();
					}
				}
			}
			else if (buildPercent != 0)
			{
				StartBuildByPercent(buildPercent);
				removedMesh = null;
			}
		}
		else
		{
			// Outside play mode, ResetMesh returns at once unless a play-mode Start stored
			// originalMesh.
			ResetMesh();
		}
	}


	void OnDestroy()
	{
		// Destroys the mesh objects this component holds.
		DestroyImmediate(mesh);
		DestroyImmediate(originalMesh);
		DestroyImmediate(removedMesh);
	}
}
