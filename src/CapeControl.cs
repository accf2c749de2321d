using UnityEngine;

public class CapeControl : MonoBehaviour
{
    private bool initialized;
    private Material assetMaterial;

    public void Initialize()
    {
        if (!initialized)
        {
            SetCapeColor(new Color32(255, 255, 255, 255));
            initialized = true;
        }
        else
        {
            Debug.LogWarning(GetType() + " has already been initialized.");
        }
    }

    /// <summary>
    /// Replaces every pure white, fully opaque texel of the cape texture with newColor. Only exact
    /// matches change, so shaded or antialiased pixels keep their colour.
    /// </summary>
    public void SetCapeColor(Color32 newColor)
    {
        Color32 originalColor = new Color32(255, 255, 255, 255);
        SkinnedMeshRenderer skinMeshRend = transform.Find("Mesh").GetComponent<SkinnedMeshRenderer>();
        // On recolours after the first, the previous generated texture and material instance are
        // destroyed and the asset material kept from the first call is put back. The material
        // access then hands back a new instance, so each call recolours from the asset texture
        // rather than the already recoloured one.
        if (initialized)
        {
            Destroy(skinMeshRend.material.mainTexture);
            Destroy(skinMeshRend.material);
            Resources.UnloadUnusedAssets();
            skinMeshRend.sharedMaterial = assetMaterial;
        }
        else
        {
            assetMaterial = skinMeshRend.sharedMaterial;
        }
        Texture2D t = (Texture2D)skinMeshRend.material.mainTexture;

        byte[] src = t.GetRawTextureData();

        // The copy keeps the source format. GetPixels32 and SetPixels32 need a format those calls
        // support. Point filtering avoids blending the replaced colour into its neighbours.
        Texture2D tempTexture = new Texture2D(t.width, t.height, t.format, false);
        tempTexture.filterMode = FilterMode.Point;
        tempTexture.LoadRawTextureData(src);
        Color32[] pixels = tempTexture.GetPixels32();//saves image data once to make it faster   

        for (int i = 0; i < pixels.Length; i++)
        {
            if (isSameColor32(pixels[i], originalColor))
            {
                pixels[i] = newColor;
            }
        }
        tempTexture.SetPixels32(pixels);
        tempTexture.Apply();
        skinMeshRend.material.mainTexture = tempTexture;
    }

    private bool isSameColor32(Color32 c1, Color32 c2)
    {
        if (c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a)
        {
            return true;
        }

        return false;
    }
}
