/*
 * Loads a sprite from Resources by name into the required Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio
{
	[RequireComponent(typeof(Image))]
	public class ImageUIHelper : MonoBehaviour
	{
		public void SetSprite(string spriteName, bool isNativeSize = false)
		{
			var image = GetComponent<Image>();
			image.sprite = string.IsNullOrEmpty(spriteName) ? null : Resources.Load<Sprite>(spriteName);
			// The Image is hidden when the name is empty or no sprite is found, and native size is
			// applied only to a found sprite.
			image.enabled = image.sprite != null;
			if (isNativeSize && image.sprite != null)
			{
				image.SetNativeSize();
			}
		}
	}
}
