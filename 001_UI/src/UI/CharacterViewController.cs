/*
 * Shows one character's 3D model under ModelContainer, with a scripted camera and a repeating
 * idle-timeout animation, and stages an evolution by loading the next model beside the current
 * one. Awake preloads each character's evo move into _characterMovePair and starts the idle camera
 * sequence. OnCharacterSelected goes through LoadCharacter, which loads a model asynchronously,
 * replaces what is shown and restarts the idle loop. OnCharacterEvolved needs a model already
 * loaded: it loads the next model hidden into _nextCharacterEvo and plays the evo clip on both
 * models. SwapCurrentModelWithNext then hides the old model and shows the new one, keeping the old
 * one in _prevCharacterEvo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
	public class CharacterViewController : MonoBehaviour, ISuperCamListener
	{
		/// <summary>
		/// Pairs a preloaded move's name with its target animation clip; PreloadCharacterEvoMoves
		/// builds one from each Move it loads.
		/// </summary>
		public class EvoInfo
		{
			public AnimationClip Clip;

			public string MoveID;

			public EvoInfo(string moveID, AnimationClip clip)
			{
				MoveID = moveID;
				Clip = clip;
			}
		}

		private const string EVO_PREVIEW_EC = "ec_evo_dark_default";

		public Transform ModelContainer;

		/// <summary>
		/// Models replaced by SwapCurrentModelWithNext stay alive but hidden here until
		/// ClearCharacters destroys them.
		/// </summary>
		private List<GameObject> _prevCharacterEvo = new List<GameObject>();

		private string _idleSequence;

		private GameObject _currentCharacter;

		private GameObject _nextCharacterEvo;

		/// <summary>
		/// Rotation captured after each load, so OnCharacterEvolved can undo any RotateModel spin
		/// before the evo plays.
		/// </summary>
		private Vector3 _startAngle;

		private IEnumerator _idleRoutine;

		/// <summary>
		/// Keyed by character ID and filled once in Awake; OnCharacterEvolved skips the evo clips
		/// for a character whose evo move failed to preload, since it has no entry here.
		/// </summary>
		private Dictionary<string, EvoInfo> _characterMovePair = new Dictionary<string, EvoInfo>();

		private WaitForSeconds _waitThreeSeconds = new WaitForSeconds(3f);

		private void Awake()
		{
			base.gameObject.AddComponent<FXEvoListener>();
			// Iterates an array copy of the character list taken at this point.
			Character[] characters = CharacterManager.Instance.Characters.ToArray();
			foreach (Character character in characters)
			{
				PreloadCharacterEvoMoves(character);
			}
			SuperCamManager.InitializeCamera();
			SuperCamManager.RegisterForEvents(this);
			_idleSequence = "s_character_management_screen";
			// On 4:3 screens the sequence name gets a suffix, giving
			// "s_character_management_screen_4_3"; OnCharacterEvolved later returns to the same
			// name.
			if (WindowsManager.Instance.GetScreenRatio() == ScreenRatio.RATIO_4_3)
			{
				_idleSequence += "_4_3";
			}
			SuperCamManager.PlaySequence(_idleSequence);
		}

		/// <summary>
		/// An evoLevel of -1 makes LoadCharacter use the character's current evolution level; the
		/// empty callback means nothing extra runs after the load.
		/// </summary>
		public void OnCharacterSelected(Character character, int evoLevel)
		{
			LoadCharacter(character, delegate
			{
			}, evoLevel);
		}

		/// <summary>
		/// _currentCharacter must be set, as it is read before anything is loaded.
		/// StopAllCoroutines ends the idle-timeout loop and any pending DelayRoutine, and nothing
		/// here restarts the idle loop.
		/// </summary>
		public void OnCharacterEvolved(Character character, Action onSequenceComplete)
		{
			_currentCharacter.transform.eulerAngles = _startAngle;
			StopAllCoroutines();
			LoadNextCharacterEvo(character, delegate
			{
				// The 1.5 s delay starts before the clips are set, so the camera returns to idle
				// and onSequenceComplete runs whether or not a clip is found.
				StartCoroutine(DelayRoutine(1.5f, delegate
				{
					SuperCamManager.PlaySequence(_idleSequence);
					onSequenceComplete();
				}));
				EvoInfo evoInfo;
				// Skipped when the next model failed to load or the character has no preloaded evo
				// move; both models get the same clip under "DefaultEvo", and only the current
				// model's Play is given the move ID.
				if (_nextCharacterEvo != null && _characterMovePair.TryGetValue(character.ID, out evoInfo))
				{
					ActorAnimationControl component = _currentCharacter.GetComponent<ActorAnimationControl>();
					if (component != null)
					{
						component.ReplaceClip(evoInfo.Clip, "DefaultEvo");
						component.Play("evo", evoInfo.MoveID);
					}
					ActorAnimationControl component2 = _nextCharacterEvo.GetComponent<ActorAnimationControl>();
					if (component2 != null)
					{
						component2.ReplaceClip(evoInfo.Clip, "DefaultEvo");
						component2.Play("evo", string.Empty);
					}
				}
			});
		}

		/// <summary>
		/// Sums scaled frame time, so at least one frame passes even with a delay of 0, and the
		/// wait stretches if Time.timeScale is lowered.
		/// </summary>
		private IEnumerator DelayRoutine(float delay, Action callback)
		{
			float t = 0f;
			while (t < delay)
			{
				yield return null;
				t += Time.deltaTime;
			}
			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// Adds value degrees to the Y angle only; the increment on the local copy just feeds the
		/// new vector.
		/// </summary>
		public void RotateModel(float value)
		{
			Vector3 eulerAngles = _currentCharacter.transform.eulerAngles;
			_currentCharacter.transform.eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y += value, eulerAngles.z);
		}

		/// <summary>
		/// The result depends only on the character data ID: for ID "x" it is "m_x_upgrade_evo_2"
		/// at any level.
		/// </summary>
		private string GetMoveID(Character character, int lvl)
		{
			return "m_" + character.GetCharacterData().ID + "_upgrade_evo_2";
		}

		/// <summary>
		/// Destroys every model this controller created; entries stay in _prevCharacterEvo and
		/// compare equal to null once destroyed, which the per-entry check handles.
		/// </summary>
		private void ClearCharacters()
		{
			for (int i = 0; i < _prevCharacterEvo.Count; i++)
			{
				if (_prevCharacterEvo[i] != null)
				{
					UnityEngine.Object.Destroy(_prevCharacterEvo[i]);
				}
			}
			if (_currentCharacter != null)
			{
				UnityEngine.Object.Destroy(_currentCharacter);
			}
			if (_nextCharacterEvo != null)
			{
				UnityEngine.Object.Destroy(_nextCharacterEvo);
			}
			// Stops only the first AudioEmitter whose name contains "timeout".
			AudioEmitter[] array = UnityEngine.Object.FindObjectsOfType<AudioEmitter>();
			for (int j = 0; j < array.Length; j++)
			{
				if (array[j].name.Contains("timeout"))
				{
					AudioManager.Instance.StopFromName(array[j].name);
					break;
				}
			}
		}

		/// <summary>
		/// Characters without evolution data, or whose move fails to preload, get no entry; a
		/// repeated character ID would make Dictionary.Add throw.
		/// </summary>
		private void PreloadCharacterEvoMoves(Character character)
		{
			if (character == null)
			{
				return;
			}
			EvolutionData evolutionData = character.GetEvolutionData();
			if (evolutionData == null)
			{
				return;
			}
			Move move = FXManager.Instance.PreloadMove(GetMoveID(character, (int)evolutionData.Level), AssetStorage.TEMPORARY);
			if (move != null)
			{
				_characterMovePair.Add(character.ID, new EvoInfo(move.name, move.targetAnim));
			}
		}

		/// <summary>
		/// Returns early, running the callback at once and leaving the idle loop alone, when the
		/// shown model's name minus the "(Clone)" suffix Instantiate adds matches the model named
		/// for this character and level.
		/// </summary>
		private void LoadCharacter(Character character, Action callback, int evoLevel)
		{
			if (_currentCharacter != null)
			{
				string text = _currentCharacter.name;
				if (text.Contains("(Clone)"))
				{
					text = text.Replace("(Clone)", string.Empty);
				}
				if (text == GameplayUtility.GetEvoModel(character, evoLevel))
				{
					if (callback != null)
					{
						callback();
					}
					return;
				}
			}
			// The character's own level, kept so the load callback can tell a preview of a higher
			// level from the current one.
			int level = (int)character.GetEvolutionData().Level;
			if (evoLevel == -1)
			{
				evoLevel = level;
			}
			GameplayUtility.LoadCharacterModelAsync(character, evoLevel, delegate(GameObject currentPrefab)
			{
				// Previewing a level above the character's own turns character lights off; any
				// other level turns them back on.
				if (evoLevel > level)
				{
					if (RenderGlobals.Instance != null)
					{
						RenderGlobals.Instance.TurnOffCharacterLights = true;
					}
				}
				else if (RenderGlobals.Instance != null)
				{
					RenderGlobals.Instance.TurnOffCharacterLights = false;
				}
				ClearCharacters();
				if (currentPrefab != null)
				{
					if (_currentCharacter != null)
					{
						UnityEngine.Object.Destroy(_currentCharacter);
					}
					_currentCharacter = UnityEngine.Object.Instantiate(currentPrefab);
					_currentCharacter.transform.SetParent(ModelContainer, false);
					FXPropController component = _currentCharacter.GetComponent<FXPropController>();
					if (component != null)
					{
						component.enabled = false;
					}
					Renderer[] componentsInChildren = _currentCharacter.GetComponentsInChildren<Renderer>(true);
					Renderer[] array = componentsInChildren;
					foreach (Renderer renderer in array)
					{
						// Passing true includes renderers on inactive children, so hidden parts
						// also land on the "Character" layer.
						renderer.gameObject.layer = LayerMask.NameToLayer("Character");
					}
				}
				if (callback != null)
				{
					callback();
				}
				// Captured after the callback, as the reference pose for OnCharacterEvolved.
				_startAngle = _currentCharacter.transform.eulerAngles;
				// Stops the previous loop first, so only one idle-timeout loop runs per
				// controller.
				if (_idleRoutine != null)
				{
					StopCoroutine(_idleRoutine);
					_idleRoutine = null;
				}
				_idleRoutine = IdleTimeoutRoutine();
				StartCoroutine(_idleRoutine);
			});
		}

		/// <summary>
		/// Every 3 s plays "idle_timeout" and waits for its completion callback before counting 3 s
		/// again; without an ActorAnimationControl it just keeps waiting. It runs until stopped.
		/// </summary>
		private IEnumerator IdleTimeoutRoutine()
		{
			while (true)
			{
				yield return _waitThreeSeconds;
				if (_currentCharacter != null)
				{
					ActorAnimationControl animControl = _currentCharacter.GetComponent<ActorAnimationControl>();
					if (animControl != null)
					{
						bool playing = true;
						animControl.Play("idle_timeout", string.Empty, delegate
						{
							playing = false;
						});
						while (playing)
						{
							yield return null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads the model for the character's current evolution level, hidden and with FX props
		/// off; the callback runs even when no prefab comes back.
		/// </summary>
		private void LoadNextCharacterEvo(Character character, Action callback)
		{
			EvolutionData evolutionData = character.GetEvolutionData();
			GameplayUtility.LoadCharacterModelAsync(character, (int)evolutionData.Level, delegate(GameObject nextPrefab)
			{
				if (nextPrefab != null)
				{
					_nextCharacterEvo = UnityEngine.Object.Instantiate(nextPrefab);
					_nextCharacterEvo.transform.SetParent(ModelContainer, false);
					FXPropController component = _nextCharacterEvo.GetComponent<FXPropController>();
					if (component != null)
					{
						component.enabled = false;
					}
					SetRenderers(false, _nextCharacterEvo);
				}
				if (callback != null)
				{
					callback();
				}
			});
		}

		/// <summary>
		/// _nextCharacterEvo must be set, since _currentCharacter takes its value and is used right
		/// after. The old model only gets hidden, not destroyed.
		/// </summary>
		public void SwapCurrentModelWithNext()
		{
			SetRenderers(false, _currentCharacter);
			FXPropController component = _currentCharacter.GetComponent<FXPropController>();
			if (component != null)
			{
				component.enabled = false;
			}
			SetRenderers(true, _nextCharacterEvo);
			_prevCharacterEvo.Add(_currentCharacter);
			_currentCharacter = _nextCharacterEvo;
			_nextCharacterEvo = null;
			FXPropController component2 = _currentCharacter.GetComponent<FXPropController>();
			if (component2 != null)
			{
				component2.enabled = true;
			}
		}

		/// <summary>
		/// Resets the light flag because LoadCharacter may have turned character lights off for a
		/// preview.
		/// </summary>
		private void OnDestroy()
		{
			SuperCamUtility.DestroySuperCam();
			ClearCharacters();
			if (RenderGlobals.Instance != null)
			{
				RenderGlobals.Instance.TurnOffCharacterLights = false;
			}
		}

		/// <summary>
		/// Without the true flag only renderers on active objects are found; each found renderer is
		/// also moved to the "Character" layer. A null object is ignored.
		/// </summary>
		private void SetRenderers(bool active, GameObject t)
		{
			if (!(t == null))
			{
				Renderer[] componentsInChildren = t.GetComponentsInChildren<Renderer>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					componentsInChildren[i].enabled = active;
					componentsInChildren[i].gameObject.layer = LayerMask.NameToLayer("Character");
				}
			}
		}

		/// <summary>
		/// Empty body that satisfies ISuperCamListener; camera events have no effect here.
		/// </summary>
		public void OnSuperCamEvent(SuperCamEventArgs args)
		{
		}
	}
}
