/*
 * Drives one battle HUD widget for an actor: the health and shield bars, level, affinity icon,
 * selection glow, arrow and ground reticle, plus queued text callouts and an info popup. Init
 * binds the actor and must run first, since Update, ToggleBar and the callouts all read state it
 * sets. Display work is deferred: Init and the output handler call MarkDirty, and Update moves the
 * widget to the actor every frame and redraws once when the flag is set. Callouts are queued and
 * drained by a single ShowCallouts coroutine, guarded by _showRoutineRunning, which spaces them
 * out in time.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.FTE;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BattleManager;


namespace UI
{
	//Shows in game health bar, it can also be used to display shields and callouts
	public class EnemyUIController : MonoBehaviour
	{
		public const string TARGET_UI = "UI/Hud/TargetUI3D";

		public PropertyIconsController PropertyIconsControl;
		public TextMeshProUGUI Level;
		public GameObject BarContainer;
		public Transform HealthBar;
		public TextMeshProUGUI HealthText;
		public GameObject HealthCritGlow;
		public Transform ShieldBar;
		public TextMeshProUGUI ShieldText;
		public GameObject BarObject;
		public GameObject SelectGlow;
		public GameObject SelectArrow;
		public GameObject CalloutObject;
		public Image CalloutImage;
		public TextMeshProUGUI CalloutText;
		public Image AffinityImage;
		/// <summary>
		/// Health fraction at or below which the critical glow shows; the default 0.2 means 20
		/// percent health or less.
		/// </summary>
		public float HealthCritValue = 0.2f;
		public bool FollowTarget = true;
		public bool UseTargetReticle = true;
		
		private ActorController _enemy;
		private int _textCalloutCount = 0;
		private GameObject _targetReticle;
		private float _reticleOffset = 0f;
		/// <summary>
		/// Highest shield value seen since the shield last dropped to zero; it is the denominator
		/// of the shield bar.
		/// </summary>
		private int _shieldAmount = 0;
		private IBattleInfoPopup _infoPopup = null;
		private CharacterData _enemyData;
		private CanvasGroup CanvasGroup;
		private bool _dirty = false;
		private readonly Queue<CalloutController.CalloutInfo> _calloutInfos = new Queue<CalloutController.CalloutInfo>();
		private bool _showRoutineRunning = false;
		private Image _hpSprite;
		private float _colorLerpTime = 0.2f;

		public string ID
		{
			get
			{
				if (_enemyData == null)
				{
					return string.Empty;
				}

				return _enemyData.ID;
			}
		}


		void Update()
		{
			if (FollowTarget)
			{
				// Positioning and redraws wait until the actor and the battle camera exist; with
				// FollowTarget off, the dirty flag is not consumed here.
				if ((_enemy != null) && (BattleManager.Instance != null) && (BattleManager.Instance.SuperCamController != null))
				{
					Vector3 targetPos = _enemy.UIDisplayWorld;
					Vector3 uiPos = WindowsManager.Instance.SuperCamToUICam(targetPos);
					transform.position = uiPos;

					// At most one redraw per frame, however many events marked the widget dirty.
					if (_dirty)
					{
						_dirty = false;
						UpdateDisplay();
					}
				}
			}
		}

		public void Init(ActorController t)
		{
			_enemy = t;

			_enemyData = _enemy.CharacterBase.GetCharacterData();
			
			if (HealthBar != null)
			{
				_hpSprite = HealthBar.GetComponent<Image>();
				if (_hpSprite != null)
				{
					// The bar starts with the full-health colour; later changes are blended by
					// ChangeColor.
					_hpSprite.color = UIColorsHelper.GetHealthColor(1);
				}
				
				if (HealthCritGlow != null)
				{
					HealthCritGlow.SetActive(false);
				}
			}
			
			if (Level != null)
			{
				Level.text = _enemy.CharacterBase.Level.ToString();
			}

			PropertyIconsControl.Init(_enemy);
			
			_targetReticle = UIManager.LoadPrefab(TARGET_UI,true, true);
			// The ground reticle is parented to the actor, not to this UI, so it moves with the
			// actor in the world.
			_targetReticle.transform.SetParent(t.transform, false);
			_targetReticle.transform.localPosition = new Vector3(0, _reticleOffset,0);
			// ToggleGroundReticle returns early when the reticle's active state already equals the
			// request, so this only hides a prefab that loaded active.
			ToggleGroundReticle(false);
			
			// The affinity enum name is lowercased into the icon path; a missing sprite leaves the
			// current image in place.
			var path = "UI/CommonIcons/Card/icon_affinity_" + t.CharacterBase.GetCharacterData().AffinityType.ToString().ToLower();
			Sprite affinityIcon = UIManager.LoadSprite(path);
            if (affinityIcon != null)
            {
                AffinityImage.sprite = affinityIcon;
            }

			CanvasGroup = GetComponent<CanvasGroup>();
		
			MarkDirty();
		}

		public void MarkDirty()
		{
			_dirty = true;
		}

		public void UpdateDisplay()
		{
            //do not update any displays once we've reached the results
            if (_enemy == null
                || HealthBar == null
                || BattleManager.Instance == null
                || BattleManager.Instance.BattleState == BattleManager.BattleStates.RESULTS
                || BattleManager.Instance.BattleState == BattleManager.BattleStates.QUITTING)
            {
                return;
            }

			if (BattleManager.Instance.GetFightType() != FightType.SKIRMISH)
			{
				// Outside skirmish fights, the opponent's actor at position 0 loses its bar and
				// reticle; UseTargetReticle is not set back to true anywhere in this class.
				if (_enemy.OwnerID == "opponent" && _enemy.PositionIndex == 0 && BarContainer!=null)
                {
                    BarContainer.SetActive(false);
                    UseTargetReticle = false;
                }
			}
			
			if(_enemy.ActorSpec.UseTargetReticle == false && BattleManager.Instance.GetFightType()==FightType.SKIRMISH)
			{
				UseTargetReticle = false;
			}

			if (_enemy.Shield > 0)
			{
				// Example: a shield of 50 sets the peak to 50; a drop to 20 gives a 0.4 bar and
				// the text 20/50; a rise to 60 makes 60 the new peak and fills the bar.
				if (_enemy.Shield > _shieldAmount)
				{
					//Increasing shield
					_shieldAmount = _enemy.Shield;
				}

				Vector3 shieldScale = ShieldBar.localScale;
				shieldScale.x = Mathf.Clamp((_enemy.Shield / (float)_shieldAmount),0,1);
				ShieldBar.localScale = shieldScale;
				if (ShieldText != null)
				{
					ShieldText.text = _enemy.Shield + "/" + _shieldAmount;
				}
			}
			else
			{
				//Reset shield
				_shieldAmount = 0;
				
				// Once the shield is gone the peak is forgotten, so the next shield is measured
				// against its own starting value.
				Vector3 shieldScale = ShieldBar.localScale;
				shieldScale.x = 0;
				ShieldBar.localScale = shieldScale;
				if (ShieldText != null)
				{
					ShieldText.text = "0/0";
				}
			}

			if (ShieldText != null)
			{
				ShieldText.gameObject.SetActive(_enemy.Shield > 0);
			}

			// The previous fraction is read before the scale changes so the colour blend starts
			// from the old health colour.
			float prevHp = HealthBar.localScale.x;
			
			Vector3 healthScale = HealthBar.localScale;
			// Example: 30 of 150 health gives 0.2, which equals the default HealthCritValue and
			// turns the critical glow on.
			healthScale.x = (_enemy.Health / (float)_enemy.MaxHealth);
			HealthBar.localScale = healthScale;


			if (_hpSprite != null)
			{
				StartCoroutine(ChangeColor(prevHp,healthScale.x));
			}

			if (HealthCritGlow != null)
			{
				HealthCritGlow.SetActive(healthScale.x <= HealthCritValue);
			}

			if (HealthText != null)
			{
				// Health text hides while a shield is up, and the shield text takes its place.
				HealthText.gameObject.SetActive(_enemy.Shield <= 0);	
				HealthText.text = _enemy.Health + "/" + _enemy.MaxHealth;
			}

			if (_enemy.Health <= 0)
			{
				SelectGlow.SetActive(false);
				ToggleSelectArrow(false);
                ToggleGroundReticle(false);
			}
			else
			{
				// In skirmish the selection shows only on the player's turn; other fight types
				// show it on any turn.
				bool targetOn = _enemy.Targeted && ActorController.CurrentTurn!=null && ActorController.CurrentTurn.OwnerID == "player";
				if (BattleManager.Instance.GetFightType() != FightType.SKIRMISH)
				{
					targetOn = _enemy.Targeted && ActorController.CurrentTurn!=null;
				}

				SelectGlow.SetActive(targetOn && UseTargetReticle);

				// Targeting mode 4 ties the arrow to the ground reticle's visibility, and mode 1
				// drives the ground reticle from the target state; other modes leave the reticle
				// as it is.
				if (BattleManager.TargetingMode == 4)
				{
					ToggleSelectArrow(_targetReticle.activeSelf && UseTargetReticle);
				}
				else
				{
					ToggleSelectArrow(targetOn && UseTargetReticle);
				}

				if (BattleManager.TargetingMode == 1)
				{
					ToggleGroundReticle(targetOn);	
				}
			}
			
			PropertyIconsControl.UpdatePropertyIcons();
		}

		public void ToggleDisplay(bool on)
		{
			ToggleGroundReticle(_enemy.Targeted);
			ToggleSelectArrow(_enemy.Targeted);
			ToggleBar(on && _enemy.Health > 0);
		}

		public void ToggleGroundReticle(bool on)
		{
            // The guard compares against the requested value, while the reticle is switched on
            // only when UseTargetReticle also allows it.
            if (_targetReticle == null || _targetReticle.activeSelf == on)
            {
                return;
            }
            _targetReticle.SetActive(on && UseTargetReticle);

            if (BattleManager.TargetingMode == 4)
            {
                ToggleSelectArrow(on && UseTargetReticle);
            }
		}

		public void ToggleSelectArrow(bool on)
		{
            if (SelectArrow == null || SelectArrow.activeSelf == on)
            {
                return;
            }
			SelectArrow.SetActive(on && UseTargetReticle);
		}

		public void ToggleBar(bool show)
		{
			if (show)
			{
				// Reads the CanvasGroup fetched in Init, so Init must have run; the widget only
				// fades and keeps its layout.
				CanvasGroup.alpha = 1;
			}
			else
			{
				CanvasGroup.alpha = 0;
			}
		}

		public void ShowInfoPopup()
		{
			if (FtueManager.Instance.ShowPopups)
			{
                // Equals(null) also catches a popup whose Unity object was destroyed behind the
                // interface reference, so a closed popup can be reopened while an open one is
                // reused.
                if (_infoPopup == null || _infoPopup.Equals(null))
                {
					if (BattleManager.Instance.GetFightType() != FightType.SKIRMISH)
					{
						// In non-skirmish fights, a companion not owned by the player gets the
						// companion card view; every other actor gets the enemy info popup.
						if (_enemy.OwnerID != "player" 
						    && _enemy.IsCompanion())
						{
							GameObject companionObject = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/17.3.3_CompanionCardView", UILayer.POPUP);
							CompanionCardPopupController companionInfo = companionObject.GetComponent<CompanionCardPopupController>();
							companionInfo.Init(_enemy);
							_infoPopup = companionInfo;
						}
						else
						{
							GameObject infoObject = WindowsManager.Instance.OpenWindow("UI/1.0_Results/1.3.1_EnemyInfo", UILayer.POPUP);
							CharacterInfoPopupController info = infoObject.GetComponent<CharacterInfoPopupController>();
							info.Init(_enemy);
							_infoPopup = info;
						}
					}
					else
					{
						GameObject infoObject = WindowsManager.Instance.OpenWindow("UI/1.0_Results/1.3.1_EnemyInfo", UILayer.POPUP);
						CharacterInfoPopupController info = infoObject.GetComponent<CharacterInfoPopupController>();
						info.Init(_enemy);
						_infoPopup = info;
					}
				}
			}
		}

		
		public IEnumerator ChangeColor(float prevHp, float hp)
		{
			if (_hpSprite != null)
			{
				float time = 0;
                Color startColor = UIColorsHelper.GetHealthColor(prevHp);
				Color endColor = UIColorsHelper.GetHealthColor(hp);
				
				// Runs until _colorLerpTime seconds pass; Color.Lerp clamps the ratio, so
				// overshooting on the last frame lands exactly on endColor.
				while (time <= _colorLerpTime)
				{
					time += Time.deltaTime;
					_hpSprite.color = Color.Lerp(startColor, endColor, time / _colorLerpTime);
					yield return null;
				}
			
			}
		}

		public void OnActorAbilityStarted(AbilityController ability)
		{
			
			AbilityData abilityData = ability.AbilityBase.GetAbilityData();
			GameObject abilityIcon = BELNEZA.AssetManager.Instance.LoadAsset("AbilityIcons_Bundle/" + abilityData.ID + ".prefab", BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
			if (abilityIcon == null)
			{
				// Falls back to a placeholder icon when the bundle has none for this ability.
				abilityIcon = BELNEZA.AssetManager.Instance.LoadAsset("AbilityIcons_Bundle/placeholder_ability_1.prefab", BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
			}
			Sprite abilityIconSprite = abilityIcon.GetComponent<Image>().sprite;
			CalloutImage.sprite = abilityIconSprite;
			CalloutText.text = abilityData.GetLocalizedName();
			
			// Turning the callout off and then on re-enables it even when it was already visible,
			// so anything reacting to enable runs again for the new ability.
			CalloutObject.SetActive(false);
			CalloutObject.SetActive(true);
		}
		
		public void OnActorOutputInfo(OutputData outputInfo)
		{
			List<CalloutController.CalloutInfo>  calloutInfos = CalloutController.CalloutInfo.ConvertOutputInfoToCalloutInfo(outputInfo);
			
			foreach(CalloutController.CalloutInfo info in calloutInfos)
			{
				// Entries without text are dropped here, unlike the direct callout overloads,
				// which queue whatever they receive.
				if (!string.IsNullOrEmpty(info.CalloutText))
				{
					_calloutInfos.Enqueue(info);
				}
			}
			
			// Only one draining coroutine runs at a time; new entries join the queue it is already
			// working through.
			if (!_showRoutineRunning)
			{
				StartCoroutine(ShowCallouts());
			}

			if (_infoPopup != null && !_infoPopup.Equals(null))
			{
				_infoPopup.UpdateStatus();
			}
			
			// Output can change health or shield, so the bars are redrawn on the next frame; the
			// callout-only overloads skip this.
			MarkDirty();
		}

		public void OnActorCalloutInfo(CalloutController.CalloutInfo info)
		{
			_calloutInfos.Enqueue(info);

			if (!_showRoutineRunning)
			{
				StartCoroutine(ShowCallouts());
			}

			if (_infoPopup != null && !_infoPopup.Equals(null))
			{
				_infoPopup.UpdateStatus();
			}
		}

		public void OnActorCalloutInfo(string calloutText)
		{
			_calloutInfos.Enqueue(CalloutController.CalloutInfo.TextToCalloutInfo(calloutText));

			if (!_showRoutineRunning)
			{
				StartCoroutine(ShowCallouts());
			}

			if (_infoPopup != null && !_infoPopup.Equals(null))
			{
				_infoPopup.UpdateStatus();
			}
		}

		private IEnumerator ShowCallouts()
		{
			// StartCoroutine runs this up to its first yield at once, so the flag is already set
			// when a second event arrives in the same frame.
			_showRoutineRunning = true;
			while (_calloutInfos.Count > 0)
			{
				// Null entries are discarded, and once the actor is dead only damage callouts
				// still show.
				if(_calloutInfos.Peek() == null || _enemy.Dead && !CalloutController.CalloutInfo.IsDamageType(_calloutInfos.Peek()))
				{
					_calloutInfos.Dequeue();
					continue;
				}

				CalloutController.CalloutInfo currentInfo = _calloutInfos.Dequeue();
				
				// calculate where we currently are
				Vector3 textPos = WindowsManager.Instance.SuperCamToUICam(_enemy.ActorTopPosition);
				CalloutController.ShowCalloutInfo(currentInfo, _enemy);
				
				// A quick callout follows after 0.23 seconds, anything else after 0.38 seconds.
				if(_calloutInfos.Count > 0 && _calloutInfos.Peek()!=null && _calloutInfos.Peek().QuickCallout)
				{
					yield return new WaitForSeconds(0.23f);
				}
				else
				{
					yield return new WaitForSeconds(0.38f);	
				}
			}
			
			_showRoutineRunning = false;
			_calloutInfos.Clear();
			yield return null;
		}
	}
}
