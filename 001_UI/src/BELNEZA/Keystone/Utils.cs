using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace BELNEZA.Keystone
{
	/// <summary>
	/// Hierarchy helpers, hashing and small engine helpers used across the game.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// The component of type T on the object, added first when missing.
		/// </summary>
		public static T RegisterComponent<T>(GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			if (component == null)
			{
				component = gameObject.AddComponent<T>();
			}

			return component;
		}

		/// <summary>
		/// The first descendant of root (depth first, inactive ones too) with that name, or null.
		/// </summary>
		public static GameObject FindGameObject(string name, GameObject root, bool logMissing = true)
		{
			GameObject found = root != null ? FindChild(root.transform, name) : null;
			if (found == null && root != null)
			{
				// A direct child by name, as Transform.Find gives it.
				Transform child = root.transform.Find(name);
				found = child != null ? child.gameObject : null;
			}
			if (found == null && logMissing)
			{
				UnityEngine.Debug.LogWarning("Utils.FindGameObject: '" + name + "' not found under '" + (root != null ? root.name : "null") + "'.");
			}

			return found;
		}

		private static GameObject FindChild(Transform parent, string name)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if (child.name == name)
				{
					return child.gameObject;
				}

				GameObject found = FindChild(child, name);
				if (found != null)
				{
					return found;
				}
			}

			return null;
		}

		/// <summary>
		/// The object itself or its nearest ancestor that has a T.
		/// </summary>
		public static GameObject FindParentWithComponent<T>(GameObject gameObject) where T : Component
		{
			for (Transform t = gameObject != null ? gameObject.transform : null; t != null; t = t.parent)
			{
				if (t.GetComponent<T>() != null)
				{
					return t.gameObject;
				}
			}

			return null;
		}

		public static string MD5Hash(string input)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
				StringBuilder sb = new StringBuilder(hash.Length * 2);
				for (int i = 0; i < hash.Length; i++)
				{
					sb.Append(hash[i].ToString("x2"));
				}

				return sb.ToString();
			}
		}

		public static void ToggleActiveRecursively(Transform root, bool active)
		{
			root.gameObject.SetActive(active);
			for (int i = 0; i < root.childCount; i++)
			{
				ToggleActiveRecursively(root.GetChild(i), active);
			}
		}

		public static void SetLayer(Transform root, int layer, bool includeChildren)
		{
			root.gameObject.layer = layer;
			if (includeChildren)
			{
				for (int i = 0; i < root.childCount; i++)
				{
					SetLayer(root.GetChild(i), layer, true);
				}
			}
		}

		/// <summary>
		/// Sizes the IMGUI debug menus' text to the screen: a 1080 pixel high screen gets 27 point text.
		/// </summary>
		public static void DebugFontUpdate()
		{
			int size = Mathf.Max(12, Screen.height / 40);
			GUI.skin.label.fontSize = size;
			GUI.skin.box.fontSize = size;
		}

		/// <summary>
		/// SetBool that is skipped, without Unity's warning, while the animator cannot take it.
		/// </summary>
		public static void SetBoolIgnore(this Animator animator, string name, bool value)
		{
			if (animator != null && animator.isActiveAndEnabled && animator.runtimeAnimatorController != null)
			{
				animator.SetBool(name, value);
			}
		}
	}
}
