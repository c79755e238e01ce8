using System.IO;
using UnityEngine;

public static class LoadImageUtility
{
    // Returns null while the file does not exist (or is not a complete image yet).
    public static Sprite LoadSprite(string path, float pixelsPerUnit)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        // LoadImage resizes the texture to the image, so 2x2 is only a starting size.
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(path)))
        {
            // A failed decode still leaves a texture behind, so free it.
            Object.Destroy(texture);
            return null;
        }

        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
    }

    public static void SaveTexture(string path, Texture2D texture)
    {
        File.WriteAllBytes(path, texture.EncodeToPNG());
    }
}
