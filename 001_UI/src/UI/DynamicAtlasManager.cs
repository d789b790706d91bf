using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// Gathers the sprites a screen draws (added textures and the images of prefabs), and after
	/// CreateAtlas hands out one shared sprite per texture name, which ReplaceImageSpritesInGameObject
	/// puts on every image drawing that texture. Textures wider or taller than the atlas size stay
	/// out. The textures come from bundles and are not readable, so each sprite keeps its own
	/// texture instead of being copied into one sheet.
	/// A struct, so a screen can hold it in a plain field; Init must run before the other calls.
	/// </summary>
	public struct DynamicAtlasManager
	{
		private int _maxSize;
		private Dictionary<string, Sprite> _sources;
		private Dictionary<string, Sprite> _atlas;

		public void Init(string name, int maxSize)
		{
			_maxSize = maxSize;
			_sources = new Dictionary<string, Sprite>();
			_atlas = new Dictionary<string, Sprite>();
		}

		/// <summary>
		/// Without a sprite the whole texture is used. A name already added keeps its first
		/// sprite.
		/// </summary>
		public void AddTexture(Texture2D texture, Sprite sprite)
		{
			if (texture == null || _sources.ContainsKey(texture.name))
			{
				return;
			}

			if (sprite == null)
			{
				sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				sprite.name = texture.name;
			}

			_sources.Add(texture.name, sprite);
		}

		public void HarvestImagesFromGameObject(GameObject root, bool includeInactive)
		{
			if (root == null)
			{
				return;
			}

			foreach (Image image in root.GetComponentsInChildren<Image>(includeInactive))
			{
				if (image.sprite != null)
				{
					AddTexture(image.sprite.texture, image.sprite);
				}
			}
		}

		public void CreateAtlas()
		{
			foreach (KeyValuePair<string, Sprite> source in _sources)
			{
				Texture2D texture = source.Value.texture;
				if (texture != null && texture.width <= _maxSize && texture.height <= _maxSize)
				{
					_atlas[source.Key] = source.Value;
				}
			}
		}

		/// <summary>
		/// Null for a texture that is not in the atlas.
		/// </summary>
		public Sprite GetSpriteFromTextureName(string textureName)
		{
			Sprite sprite;
			if (_atlas != null && textureName != null && _atlas.TryGetValue(textureName, out sprite))
			{
				return sprite;
			}
			return null;
		}

		public void ReplaceImageSpritesInGameObject(GameObject root)
		{
			if (root == null || _atlas == null)
			{
				return;
			}

			foreach (Image image in root.GetComponentsInChildren<Image>(true))
			{
				if (image.sprite != null && image.sprite.texture != null)
				{
					Sprite sprite = GetSpriteFromTextureName(image.sprite.texture.name);
					if (sprite != null)
					{
						image.sprite = sprite;
					}
				}
			}
		}

		/// <summary>
		/// Lets go of the gathered sources once the atlas is built; the atlas sprites stay.
		/// </summary>
		public void Sleep()
		{
			if (_sources != null)
			{
				_sources.Clear();
			}
		}

		public void Clear()
		{
			if (_sources != null)
			{
				_sources.Clear();
			}
			if (_atlas != null)
			{
				_atlas.Clear();
			}
		}
	}
}
