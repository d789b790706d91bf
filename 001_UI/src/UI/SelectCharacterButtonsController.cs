/*
 * Builds one button per character from a prefab under a container and keeps track of which one is
 * selected by character ID. Init creates the buttons and can preselect a character.
 * SelectCharacter moves the highlight and reports the choice through the stored callback. Init
 * expects a single call, since a second one would repeat IDs in Dictionary.Add.
 */
using System;
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Model;
using UnityEngine;

namespace UI
{
	public class SelectCharacterButtonsController : MonoBehaviour
	{
		[SerializeField]
		private Transform _ButtonContainer;

		private Action<Character> _onSelectCharacter;

		private Dictionary<string, SelectCharacterButtonController> _buttonsByCharacter = new Dictionary<string, SelectCharacterButtonController>();

		private string _selectedCharacterId = string.Empty;

		/// <summary>
		/// With showLocked false, locked characters get no button. A given selectedCharacter is
		/// highlighted and reported once through the callback after all buttons exist.
		/// </summary>
		public void Init(Action<Character> onSelectCharacter, bool showLocked = true, Character selectedCharacter = null)
		{
			_onSelectCharacter = onSelectCharacter;
			if (selectedCharacter != null)
			{
				_selectedCharacterId = selectedCharacter.ID;
			}
			// With no container assigned, buttons go under this object.
			if (_ButtonContainer == null)
			{
				_ButtonContainer = base.transform;
			}
			Character[] characters = CharacterManager.Instance.Characters.ToArray();
			foreach (Character character in characters)
			{
				if (!showLocked && !CharacterManager.Instance.IsCharacterUnlocked(character.ID))
				{
					continue;
				}
				GameObject gameObject = UIManager.LoadPrefab("UI/20.0_Guilds/SelectCharacterButton", true, true, AssetStorage.TEMPORARY);
				gameObject.transform.SetParent(_ButtonContainer, false);
				SelectCharacterButtonController selectCharacterButtonController = gameObject.GetComponent<SelectCharacterButtonController>();
				selectCharacterButtonController.Init(character, SelectCharacter);
				// Selected or idle state is set only when a selection exists; otherwise buttons
				// keep the prefab's default state.
				if (!string.IsNullOrEmpty(_selectedCharacterId))
				{
					if (character.ID.Equals(_selectedCharacterId))
					{
						selectCharacterButtonController.SetSelected();
					}
					else
					{
						selectCharacterButtonController.SetIdle();
					}
				}
				// Locked state is applied after the selected or idle state.
				if (!CharacterManager.Instance.IsCharacterUnlocked(character.ID))
				{
					selectCharacterButtonController.SetLocked();
				}
				_buttonsByCharacter.Add(character.ID, selectCharacterButtonController);
			}
			if (selectedCharacter != null && _onSelectCharacter != null)
			{
				_onSelectCharacter(selectedCharacter);
			}
		}

		/// <summary>
		/// Picking the current ID again does nothing. A character with no button, such as a hidden
		/// locked one, still idles the old button and fires the callback, but _selectedCharacterId
		/// stays unchanged.
		/// </summary>
		public void SelectCharacter(Character character)
		{
			if (!string.IsNullOrEmpty(_selectedCharacterId) && character.ID.Equals(_selectedCharacterId))
			{
				return;
			}
			if (_buttonsByCharacter.ContainsKey(_selectedCharacterId))
			{
				_buttonsByCharacter[_selectedCharacterId].SetIdle();
			}
			if (_buttonsByCharacter.ContainsKey(character.ID))
			{
				_buttonsByCharacter[character.ID].SetSelected();
				_selectedCharacterId = character.ID;
			}
			if (_onSelectCharacter != null)
			{
				_onSelectCharacter(character);
			}
		}
	}
}
