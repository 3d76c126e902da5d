/*
 * Gives this SkinnedMeshRenderer the bones and root bone of otherRender and recalculates its
 * shared mesh bounds, every frame in the editor and just once in play mode before the component
 * removes itself.
 */
using UnityEngine;

[RequireComponent(typeof(SkinnedMeshRenderer))]
[ExecuteInEditMode]
public class CopySkinnedBone : BSObjectBehaviour
{
    public SkinnedMeshRenderer otherRender;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (otherRender)
        {
            SkinnedMeshRendererComponent.bones = otherRender.bones;
            SkinnedMeshRendererComponent.rootBone = otherRender.rootBone;

            SkinnedMeshRendererComponent.sharedMesh.RecalculateBounds();
        }

        if (Application.isPlaying)
            Destroy(this);
    }
}
