using UnityEngine;

[AddComponentMenu("GarlaTo/Clothes/Simple Switch Clothes")]
[ExecuteInEditMode]
public class SwitchableClothes : SwitchableObject
{
	
	/// <summary>
	/// Binds every skinned variant to this object's skeleton so swapped pieces deform with the
	/// character.
	/// </summary>
	void Start () {
		for(int i = 0; i < listGraphicObjects.Count; i++)
        {
			if(listGraphicObjects[i])
            {
				SkinnedMeshRenderer skinnedMeshRenderer = listGraphicObjects[i].GetComponent<SkinnedMeshRenderer>();
				// if it is skinned mesh, compatible with main transform's skinned mesh.
				if(skinnedMeshRenderer)
                {
					// apply bone setting.
					if(SkinnedMeshRendererComponent)
                    {
						skinnedMeshRenderer.bones = SkinnedMeshRendererComponent.bones;
						skinnedMeshRenderer.rootBone = SkinnedMeshRendererComponent.rootBone;
					}
					if(skinnedMeshRenderer.sharedMesh) {
						// Bounds are recalculated because the shared mesh may be culled wrongly
						// with the new bones.
						skinnedMeshRenderer.sharedMesh.RecalculateBounds();
					}
				}
			}
		}
	}
	
	protected override void Update(){
		// Nothing happens unless the index changed.
		if(!IsChanged())
        {
			return;
		}
		base.Update();
		// In the editor Start does not rebind newly chosen pieces, so the selected one is bound
		// here; an index beyond the list throws.
		if(index >= 0 && !Application.isPlaying && listGraphicObjects[index])
        {
			SkinnedMeshRenderer skinnedMeshRenderer = listGraphicObjects[index].GetComponent<SkinnedMeshRenderer>();
			// if it is skinned mesh, compatible with main transform's skinned mesh.
			if(skinnedMeshRenderer)
            {
				// apply bone setting.
				if(SkinnedMeshRendererComponent)
                {
					skinnedMeshRenderer.bones = SkinnedMeshRendererComponent.bones;
					skinnedMeshRenderer.rootBone = SkinnedMeshRendererComponent.rootBone;
				}
			}
		}
    }
}
