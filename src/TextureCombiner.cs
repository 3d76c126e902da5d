/*
 * On Start, builds one atlas material covering every material registered by CombineTextureObject.
 * It packs each material's main texture into an atlas of the chosen size and passes the resulting
 * rects to CombineTextureObject.AssignMaterialAndUV, which remaps the meshes. Optionally it also
 * packs the normal maps, in the same material order, into a second atlas.
 */
using GarlaTo;
using System.Collections.Generic;

using UnityEngine;
public class TextureCombiner : BSObjectBehaviour
{
    public enum AtlasSize
    {
        x1024   = 1024,
        x2048   = 2048,
        x4096   = 4096,
        x8192   = 8192
    }
    public AtlasSize atlasSize = AtlasSize.x4096;
    public bool combineNormal = true;

    private Texture2D[] GetTexturesFromMaterials(params Material[] mats)
    {
        return this.GetTexturesFromMaterials("_MainTex", mats);
    }

    private Texture2D[] GetTexturesFromMaterials(string textureName, params Material[] mats)
    {
        List<Texture2D> result = new List<Texture2D>();
        // One texture for each material, in the materials' order, so slot i is material i's in
        // every atlas, even where materials share a texture.
        foreach (var item in mats)
        {
            result.Add((Texture2D)item.GetTexture(textureName));
        }
        Resources.UnloadUnusedAssets();
        return result.ToArray();
    }

    void Start()
    {
        // Requires the Standard shader to be available at run time.
        Material finalMat = new Material(Shader.Find("Standard"));

        Texture2D atlasTexture = new Texture2D((int)this.atlasSize, (int)this.atlasSize);
        atlasTexture.hideFlags = HideFlags.HideAndDontSave;

        var textureList = GetTexturesFromMaterials(CombineTextureObject.AllSharedMaterials);

        // Returns one rect in 0..1 atlas coordinates for each input texture, in input order, with
        // 2 pixels of padding between them.
        Rect[] uv = atlasTexture.PackTextures(textureList, 2);
        CombineTextureObject.AssignMaterialAndUV(finalMat, uv);

        finalMat.mainTexture = atlasTexture;

        // The normal atlas uses the same material order as the main atlas, so slot i again belongs
        // to material i.
        if (this.combineNormal)
        {
            Texture2D atlasTextureNML = new Texture2D((int)this.atlasSize, (int)this.atlasSize);
            atlasTextureNML.hideFlags = HideFlags.HideAndDontSave;

            var textureListNML = GetTexturesFromMaterials("_BumpMap", CombineTextureObject.AllSharedMaterials);
            atlasTextureNML.PackTextures(textureListNML, 2);

            finalMat.SetTexture("_BumpMap", atlasTextureNML);

        }
        Debug.Log("Combined " + uv.Length + " Textures ");

        Resources.UnloadUnusedAssets();

    }


}
