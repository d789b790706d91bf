/*
 * Fills a reused scroll view cell with the chat bubble prefab the message names and passes the
 * message to that bubble's controller. Each Init destroys the previous bubble first, so a reused
 * cell does not keep an old one.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;

namespace UI
{
	/// <summary>
	/// This Class loads a chat cell for the type of chat message.
	/// </summary>
	public class ChatMessageCellController : ScrollViewCell
	{
		private GameObject _bubble;

		public void Init(ChatMessage message)
		{
			if (_bubble != null)
			{
				Destroy(_bubble);
			}
			string prefabName = message.GetCellPrefab();
			// A null or empty name logs and returns, leaving the cell empty since the old bubble
			// is already destroyed.
			if (string.IsNullOrEmpty(prefabName))
			{
				Debug.LogError("No chat cell prefab for message.");
				return;
			}
			_bubble = UIManager.LoadPrefab(prefabName, true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			if (_bubble == null)
			{
				Debug.LogError("Unable to load chat cell prefab: " + prefabName);
				return;
			}
			// Passing false keeps the prefab's local position, rotation and scale under the cell
			// rather than its world placement.
			_bubble.transform.SetParent(this.transform, false);
			ChatCellBaseController controller = _bubble.GetComponent<ChatCellBaseController>();
			controller.Init(message);
		}
    }
}
