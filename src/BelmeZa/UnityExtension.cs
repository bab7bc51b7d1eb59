using System.Collections;
using UnityEngine;

namespace BelmeZa
{
    public static class UnityExtension
    {
        /// <summary>
        /// Has every widget under the game object laid out again at once, even while the game is
        /// paused.
        /// </summary>
        public static void AntiUpdateDownwards(this GameObject aGameObject)
        {
            foreach (UIWidget widget in aGameObject.GetComponentsInChildren<UIWidget>())
            {
                widget.MarkAsChanged();
            }
        }

        /// <summary>
        /// Shows the sprite of that name, from the atlas of that name (a resource); an atlas that is
        /// not found keeps the current one.
        /// </summary>
        public static IEnumerator ChangeAtlasAndSprite(this UISprite aSprite, string aAtlasName, string aSpriteName)
        {
            if (aSprite.atlas == null || aSprite.atlas.name != aAtlasName)
            {
                ResourceRequest request = Resources.LoadAsync(aAtlasName, typeof(GameObject));
                yield return request;
                GameObject atlas = request.asset as GameObject;
                if (atlas != null && atlas.GetComponent<UIAtlas>() != null)
                {
                    aSprite.atlas = atlas.GetComponent<UIAtlas>();
                }
            }
            aSprite.spriteName = aSpriteName;
            aSprite.SetDirty();
        }
    }
}
