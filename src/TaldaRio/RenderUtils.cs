using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Drawing downloaded images: as a sprite of their own, or on an object turned into a plain
    /// textured quad.
    /// </summary>
    public static class RenderUtils
    {
        /// <summary>
        /// Sprites made from textures have one world unit a pixel, as the 2D Toolkit art.
        /// </summary>
        public const float PixelsPerUnit = 1f;

        /// <summary>
        /// Shows the texture on the given renderer; without one, on the SpriteRenderer of a new
        /// object named after the texture, with the sprite centred on it. Returns the renderer.
        /// </summary>
        public static Renderer CreateSpriteFromTexture(Texture2D texture, Renderer renderer = null)
        {
            if (renderer == null)
            {
                GameObject go = new GameObject(string.IsNullOrEmpty(texture.name) ? "Sprite" : texture.name);
                renderer = go.AddComponent<SpriteRenderer>();
            }

            SpriteRenderer spriteRenderer = renderer as SpriteRenderer;
            if (spriteRenderer != null)
            {
                Rect rect = new Rect(0, 0, texture.width, texture.height);
                spriteRenderer.sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), PixelsPerUnit);
            }
            renderer.material.mainTexture = texture;
            return renderer;
        }

        /// <summary>
        /// Replaces the object's mesh (a 2D Toolkit sprite's, whose component goes) with a quad
        /// that shows a whole texture. With keepSize the quad covers the old mesh's extent, else
        /// it is one unit wide and high, centred on the object.
        /// </summary>
        public static void ConvertToQuadMesh(GameObject gameObject, bool keepSize)
        {
            MeshFilter filter = gameObject.GetOrAddComponent<MeshFilter>();
            Bounds old = filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();

            foreach (tk2dBaseSprite sprite in gameObject.GetComponents<tk2dBaseSprite>())
            {
                Object.Destroy(sprite);
            }

            Vector3 min = new Vector3(-0.5f, -0.5f, 0f);
            Vector3 max = new Vector3(0.5f, 0.5f, 0f);
            if (keepSize && old.size.x > 0f && old.size.y > 0f)
            {
                min = old.min;
                max = old.max;
            }

            Mesh mesh = new Mesh();
            mesh.vertices = new[]
            {
                new Vector3(min.x, min.y, 0f), new Vector3(max.x, min.y, 0f),
                new Vector3(min.x, max.y, 0f), new Vector3(max.x, max.y, 0f),
            };
            mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
            mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            mesh.RecalculateBounds();
            filter.sharedMesh = mesh;

            if (gameObject.GetComponent<Renderer>() == null)
            {
                gameObject.AddComponent<MeshRenderer>();
            }
        }
    }
}
