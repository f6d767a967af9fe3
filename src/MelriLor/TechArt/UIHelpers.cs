/*
 * Creates solid-colour textures. Three helpers wrap the general method with fixed opaque colours
 * at the default 1 by 1 size.
 */
using UnityEngine;


namespace MelriLor.TechArt
{
    public class UIHelpers
    {
        /// <summary>
        /// Fills width times height pixels with the colour and calls Apply to upload them. Repeat
        /// wrapping lets a 1 by 1 texture cover any area as a flat colour.
        /// </summary>
        public static Texture2D CreateColourTexture(Color colour, int width = 1, int height = 1)
        {
            Color[] pixels = new Color[width * height];
            for (int i = 0; i < width * height; i++)
            {
                pixels[i] = colour;
            }

            Texture2D texture = new Texture2D(width, height);
            texture.SetPixels(pixels);
            texture.Apply();
            texture.wrapMode = TextureWrapMode.Repeat;
            return texture;
        }

        public static Texture2D CreateGreyTexture()
        {
            return CreateColourTexture(new Color(0.25f, 0.25f, 0.25f, 1.0f));
        }

        public static Texture2D CreateBlueTexture()
        {
            return CreateColourTexture(new Color(0.25f, 0.3f, 0.7f, 1.0f));
        }

        public static Texture2D CreateLightTexture()
        {
            return CreateColourTexture(new Color(0.95f, 0.95f, 0.95f, 1.0f));
        }
    }
}
