/*
 * Drives one combatant's battle HUD panel. Init binds an ActorController, and callers then use
 * UpdateHealth, UpdateSpecialPips, UpdatePropertyIcons, OnAbilityPlayed and OnPlayerDamaged to
 * mirror that actor's state. Health and shield bars animate from the last ratio drawn, kept in
 * _lastHPRatio and _lastShieldRatio. A coroutine fades the health bar colour over the bar's own
 * animation time. Special pips are spawned once per point of maximum special, and portrait
 * reactions and status icons are handed to PlayerImageController and PropertyIconsController.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using TMPro;

namespace UI
{
    public class PlayerBattleHudController : MonoBehaviour
    {
        // Player Name
        [SerializeField] private TextController _PlayerName;
        // Level Icon, Affinity Icon, Name & Image
        [SerializeField] private TextMeshProUGUI _PlayerLevel;
        [SerializeField] private Image _PlayerAffinity;
        [SerializeField] private Image _PlayerImage;
        [SerializeField] private PlayerImageController _PlayerImageController;
        // Hp, Shield and Special Bars
        [SerializeField] private ProgressBarWidgetController _PlayerHealthBar;
        [SerializeField] private ProgressBarWidgetController _PlayerShieldBar;
        [SerializeField] private GameObject _HealthCritGlow;
        [SerializeField] private UnityEngine.Transform _SpecialPipsContainer;
        [SerializeField] private Image _SpecialIcon;
        // Notification animation with Id 
        [SerializeField] private Animation _NotificationAnimator;
        [SerializeField] private Image _NotificationImage;
        [SerializeField] private TextMeshProUGUI _NotificationText;
        // Card animation which holds card view
        [SerializeField] private Animation _CardAnimator;
        [SerializeField] private AbilityCardView _CardView;

        // Effects Icons
        [SerializeField] private PropertyIconsController _PropertyIconsController;

        // Health Critical Value - when the health ratio drops to this or below, the critical glow is shown.
        [SerializeField] private float _HealthCritValue = 0.2f; // 20%

        /// <summary>
        /// One Animation per spawned special pip, in container order. Once InitInternal has run,
        /// its count is the actor's maximum special. UpdateSpecialPips does nothing while the list
        /// is empty.
        /// </summary>
        private List<Animation> _specialPipAnimators = new List<Animation>();
        private ActorController _player;
        /// <summary>
        /// True for the player's own side: ability notifications then slide in from the left, and
        /// when false they slide in from the right.
        /// </summary>
        private bool _ally;
        private List<string> _equippedAbilitiesIds = new List<string>();

        /// <summary>
        /// Both ratios start at 1 to match InitInternal setting both bars full, so an actor at full
        /// health triggers no animation on the first update.
        /// </summary>
        private float _lastHPRatio = 1f;
        private float _lastShieldRatio = 1f;

        private const string CLIP_NOTIFICATION_LEFT = "HUDNotificationInLeft";
        private const string CLIP_NOTIFICATION_RIGHT = "HUDNotificationInRight";

        private float _colorLerpTime = .2f; //same constantTime from the hp bar.

        public ActorController Player
        {
            get { return _player; }
        }

        /// <summary>
        /// Must run before any update call. It stores the actor, reads the health bar's Image and
        /// animation time, then builds the rest of the panel in InitInternal. The bar colour starts
        /// at the colour for _lastHPRatio, which is 1 on a first call.
        /// </summary>
        public void Init(ActorController player, bool ally = true, string playerName = "")
        {
            _player = player;
            _ally = ally;

            if(_PlayerName != null) {
                _PlayerName.text = playerName;
            }

            for (int i = 0; i < _player.EquippedAbilities.Count; i++)
            {
                _equippedAbilitiesIds.Add(_player.EquippedAbilities[i].AbilityBase.Id);
            }

            if(_PlayerHealthBar != null && _PlayerHealthBar.Bar) {
                _hpSprite = _PlayerHealthBar.Bar.GetComponent<Image>();
                if(_hpSprite != null) {
                    _hpSprite.color = UIColorsHelper.GetHealthColor(_lastHPRatio);
                }

                if(_HealthCritGlow != null) {
                    _HealthCritGlow.SetActive(false);
                }

                // Makes the colour fade in ChangeColor last exactly as long as the bar's own fill
                // animation.
                _colorLerpTime = _PlayerHealthBar.AnimConstantTime;
            }
            InitInternal();
        }

        /// <summary>
        /// Fills the static parts from the actor's character data, sets both bars full, syncs them
        /// to live values, then spawns one pip prefab per point of GetMaxSpecial. The affinity and
        /// special icons are resource paths built from the affinity type and the character ID.
        /// </summary>
        void InitInternal()
        {
            _PlayerLevel.text = _player.CharacterBase.Level.ToString();
            _PlayerAffinity.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_attack_" + _player.CharacterBase.GetCharacterData().AffinityType.ToString());

            // Both bars start full so UpdateHealth drains them from 1, matching the starting last
            // ratios.
            _PlayerHealthBar.Set(1, string.Empty);
            _PlayerShieldBar.Set(1, string.Empty);

            UpdateHealth();
            UpdateSpecialPips();
            _SpecialIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_special_" + _player.CharacterBase.GetCharacterData().ID);
            
            for(int i = 0; i < _player.ActorClass.GetMaxSpecial(); i++)
            {
                GameObject pip = UIManager.LoadPrefab("UI/Hud/SpecialBarPip");
                pip.transform.SetParent(_SpecialPipsContainer, false);
                _specialPipAnimators.Add(pip.GetComponent<Animation>());
            }

            _PlayerImageController.Init(_player.CharacterBase.GetCharacterData().ID);

            _PropertyIconsController.Init(_player);
        }

        public void UpdateHealth()
        {
            if(_player == null)
            {
                return;
            }

            // Example: 30 of 120 health gives 0.25. From a last ratio of 1 the bar drains, and the
            // critical glow stays off because 0.25 is above the default 0.2. The colour fades from
            // the full-health colour to the 0.25 one. An unchanged ratio starts neither a bar
            // animation nor a fade.
            float hpRatio = (float)_player.Health / (float)_player.MaxHealth;
            hpRatio = Mathf.Clamp(hpRatio, 0, 1);

            if(hpRatio > _lastHPRatio)
            {
                _PlayerHealthBar.Grow(hpRatio);
            }
            else if(hpRatio < _lastHPRatio)
            {
                _PlayerHealthBar.Drain(hpRatio);
            }

            if(hpRatio != _lastHPRatio) {
                if(_HealthCritGlow != null) {
                    _HealthCritGlow.SetActive(hpRatio <= _HealthCritValue);
                }

                if(_hpSprite != null) {
                    StartCoroutine(ChangeColor(_lastHPRatio, hpRatio));
                }
            }

            _lastHPRatio = hpRatio;


            // The shield bar is shown only while the actor has shield. With none, it is hidden and
            // zeroed, and _lastShieldRatio becomes 0 so a later shield grows from empty.
            float shieldRatio;
            if(_player.Shield > 0)
            {
                _PlayerShieldBar.gameObject.SetActive(true);

                shieldRatio = (float)_player.Shield / (float)_player.MaxShield;
                shieldRatio = Mathf.Clamp(shieldRatio, 0, 1);

                if(shieldRatio > _lastShieldRatio)
                {
                    _PlayerShieldBar.Grow(shieldRatio);
                }
                else if(shieldRatio < _lastShieldRatio)
                {
                    _PlayerShieldBar.Drain(shieldRatio);
                }

                _lastShieldRatio = shieldRatio;
            }
            else
            {
                _PlayerShieldBar.gameObject.SetActive(false);

                _PlayerShieldBar.Set(0, string.Empty);
                _lastShieldRatio = 0;
            }

			// Update text
			if(_player.Shield > 0) {
				// The label counts shield as extra health against MaxHealth, so 80 health plus 20
				// shield out of 100 reads 100/100.
				_PlayerHealthBar.Text.text = (_player.Health + _player.Shield) + "/" + _player.MaxHealth;
			}
			else 
			{
				_PlayerHealthBar.Text.text = (_player.Health).ToString() + "/" + _player.MaxHealth;
			}
        }

        /// <summary>
        /// Pip i plays SpecialBarIdle when i+1 is at most CurrentSpecial, otherwise
        /// SpecialBarDeactivated; with 3 pips and 2 special that gives idle, idle, deactivated.
        /// Every pip's clip is stopped and replayed on each call. The portrait goes into focus only
        /// when CurrentSpecial equals the pip count.
        /// </summary>
        public void UpdateSpecialPips()
        {
            if (_player == null || _specialPipAnimators.Count == 0)
            {
                return;
            }

            List<string> newSpecialIdle = new List<string>();
            for (int i = 0; i < _specialPipAnimators.Count; i++)
            {
                if((i +1) <= _player.CurrentSpecial)
                {
                    newSpecialIdle.Add("SpecialBarIdle");
                }
                else
                {
                    newSpecialIdle.Add("SpecialBarDeactivated");
                }
            }

            for (int np = 0; np < _specialPipAnimators.Count; np++)
            {
                var pip = _specialPipAnimators[np];
                pip.Stop();
                pip.Play(newSpecialIdle[np]);
            }

            if (_player.CurrentSpecial == _specialPipAnimators.Count)
            {
                _PlayerImageController.SetFocus(true);
            }
            else
            {
                _PlayerImageController.SetFocus(false);
            }
        }

        public void UpdatePropertyIcons()
        {
            _PropertyIconsController.UpdatePropertyIcons();
        }

        // Handles the animation + notification
        public void OnAbilityPlayed(AbilityController cont)
        {
            if (cont == null)
            {
                return;
            }

            // Builds the tag's icon path from the ability data. ATTACK gives icon_attack_ plus the
            // lowercased affinity, HEAL and SHIELD give icon_heal or icon_shield, and any other
            // type leaves the lookup empty. If that sprite fails to load, it falls back to icon_
            // plus the affinity; when neither loads, the image keeps its previous sprite.
            AbilityData abilityData = cont.AbilityBase.GetAbilityData();

            string affinityString = string.Empty;
            if (abilityData != null)
            {
                affinityString = abilityData.AffinityType.ToString().ToLower();
            }

            string iconLookUp = string.Empty;
            if (abilityData != null)
            switch (abilityData.AbilityType)
            {
                case GameplayCommon.AbilityTypes.ATTACK:
                    iconLookUp = abilityData.AbilityType.ToString().ToLower() + "_" + affinityString;
                    break;
                case GameplayCommon.AbilityTypes.HEAL:
                case GameplayCommon.AbilityTypes.SHIELD:
                    iconLookUp = abilityData.AbilityType.ToString().ToLower();
                    break;
            }

            Sprite sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_" + iconLookUp);

            //Try to find sprite by affinity type if no sprite was found by lookup id
            if (sprite == null)
            {
                sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_" + affinityString);
            }

            if (sprite != null)
            {
                _NotificationImage.sprite = sprite;
            }
            _NotificationText.text = abilityData != null ? abilityData.GetLocalizedName() : string.Empty;

            AudioManager.Instance.PlayFromAudioBank("battle_ability_tag");

            // In raids every tag uses the right-side clip, and the card and the portrait cast
            // animation are skipped.
            if(BattleManager.Instance.GetFightType() == BattleManager.FightType.RAID)
            {
                _NotificationAnimator.Stop();
                _NotificationAnimator.Play(CLIP_NOTIFICATION_RIGHT);
                return;
            }

            // The actor at position 0 gets the full card animation with a power preview plus the
            // portrait cast; any other actor gets only the small tag. Allies use the left clip and
            // enemies the right one, and the enemy card also has its progress bar view hidden.
            if (_ally)
            {
                if (cont.Actor.PositionIndex == 0)
                {
                    if(_CardView != null)
                    {
                        _CardView.Init(cont.AbilityBase, AbilityBase.CardMode.BATTLE);
                        // Power text is the card's inline power icon followed by the output power
                        // previewed by GameplayUtility.
                        var output = _CardView.GetPowerIconInlineText() + " " + GameplayUtility.GetAbilityPowerValuePreview(cont).OutputPower;
                        _CardView.UpdatePowerText(output);
                    }
                    _CardAnimator.Stop();
                    _CardAnimator.Play(CLIP_NOTIFICATION_LEFT);
                    _PlayerImageController.TriggerCast();
                }
                else
                {
                    _NotificationAnimator.Stop();
                    _NotificationAnimator.Play(CLIP_NOTIFICATION_LEFT);
                }
            }
            else
            {
                if (cont.Actor.PositionIndex == 0)
                {
                    if (_CardView != null)
                    {
                        _CardView.Init(cont.AbilityBase, AbilityBase.CardMode.BATTLE);
                        var output = _CardView.GetPowerIconInlineText() + " " + GameplayUtility.GetAbilityPowerValuePreview(cont).OutputPower;
                        _CardView.UpdatePowerText(output);
                        _CardView.SetHiddenProgressBarView();
                    }
                    _CardAnimator.Stop();
                    _CardAnimator.Play(CLIP_NOTIFICATION_RIGHT);
                    _PlayerImageController.TriggerCast();
                }
                else
                {
                    _NotificationAnimator.Stop();
                    _NotificationAnimator.Play(CLIP_NOTIFICATION_RIGHT);
                }
            }
        }

        private Image _hpSprite;

        /// <summary>
        /// Fades the health bar colour over _colorLerpTime seconds, one step per frame. Color.Lerp
        /// clamps its factor to 1, so the last frame, where time passes the limit, lands exactly on
        /// the end colour.
        /// </summary>
        public IEnumerator ChangeColor(float prevHp, float hp)
        {
            if(_hpSprite != null) {
                float time = 0;
                Color startColor = UIColorsHelper.GetHealthColor(prevHp);
                Color endColor = UIColorsHelper.GetHealthColor(hp);

                while (time <= _colorLerpTime)
                {
                    time += Time.deltaTime;
                    _hpSprite.color = Color.Lerp(startColor, endColor, time / _colorLerpTime);
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Only the portrait reacts here; the health bar changes only through UpdateHealth.
        /// </summary>
        public void OnPlayerDamaged()
        {
            _PlayerImageController.TriggerHit();
        }
    }
}
