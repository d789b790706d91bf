/*
 * Drives an ability card button during battle. It reads the player's state to decide whether the
 * card can be used, shows glow and focus cues, and colours the power number against its starting
 * value. A tap selects the ability and a long press opens the card popup. The pointer handlers set
 * _buttonDown and _pointerIn, Update adds up hold time while both are true, and a release that
 * still has _buttonDown set goes through SelectCard into ActivateAbility, which reports to the
 * battle HUD. SetInteractable caches its last inputs so the visuals are only redone on a change,
 * and the _activatable flag it sets gates both activation and CanClick.
 */
#region

using System;
using UnityEngine;
using BELNEZA.Keystone;

#endregion

namespace UI
{
  public class AbilityButtonBattleController : AbilityButtonView
  {
    /// <summary>
    /// When true, UpdateInteractiveState makes the card non-interactable whatever the turn, phase
    /// or ability state.
    /// </summary>
    public bool LockInteraction;
    [SerializeField] protected Color _DefaultPowerValueColor;
    [SerializeField] protected Color _PositivePowerValueColor;
    [SerializeField] protected Color _NegativePowerValueColor;
    /// <summary>
    /// Set by ToggleFade and cleared only when the fade-in animation finishes; while true, presses
    /// are ignored and CanClick is false.
    /// </summary>
    protected bool _isFading;
    /// <summary>
    /// The last output power shown; GetPowerText compares each new value with it to decide whether
    /// to pulse the text.
    /// </summary>
    protected int _lastPower;
    /// <summary>
    /// Both cached flags start true, so a first call with any false argument goes through, while a
    /// first call of (true, true) is skipped unless forceUpdate is passed.
    /// </summary>
    protected bool _lastManaDim = true;
    protected bool _lastInteractable = true;

    /// <summary>
    /// Whether the Focus glow should show; GetPowerText writes it from the preview, and
    /// SetInteractable recomputes it per class before using it.
    /// </summary>
    protected bool _hasFocus;

    /// <summary>
    /// Written only by SetInteractable and true only when that call put the card into the ACTIVE
    /// state.
    /// </summary>
    protected bool _activatable;

    protected AbilityController _abilityController;
    protected BattleHudController _battleHud;
    protected ActorController _player;
    protected BELNEZA.Client.Gamedata.AbilityData _abilityData;

    private int _lastInitialPower;
    private const string TEXT_PULSE_ANIMATION = "TextPulseOnce";

    /// <summary>
    /// Gives null when either the card view or its glow image is missing.
    /// </summary>
    internal GameObject GlowGameObject
    {
      get
      {
        if (_uiCardView != null && _uiCardView.GlowImage != null)
          return _uiCardView.GlowImage.gameObject;

        return null;
      }
    }

    /// <summary>
    /// Returns without storing anything when abilityController is null, so later calls see unset
    /// fields. The ability data is read before base.Init, and the initial card state is applied
    /// last, once the HUD and player are stored.
    /// </summary>
    public void Init(AbilityController abilityController,
      BattleHudController battleHud,
      ActorController player,
      AbilityBase.CardStates initialCardState = AbilityBase.CardStates.INACTIVE)
    {
      if (abilityController == null)
        return;

      _abilityController = abilityController;
      _abilityData = abilityController.AbilityBase.GetAbilityData();
      base.Init(abilityController.AbilityBase, CardMode.BATTLE);
      _battleHud = battleHud;
      _player = player;
      SetCardState(initialCardState);
    }

    /// <summary>
    /// Hold time only builds up while the button is pressed and the pointer is inside. The
    /// threshold is _actionTime scaled by the battle's GameTimeScale, so 0.5 at scale 2 fires after
    /// 1 second of summed deltaTime. The timer resets after each hold, so holds repeat if
    /// _buttonDown stays set.
    /// </summary>
    private void Update()
    {
      if (BattleManager.Instance == null)
        return;

      if (_buttonDown && _pointerIn)
      {
        _heldTime += Time.deltaTime;
        if (_heldTime >= _actionTime * BattleManager.Instance.GameTimeScale)
        {
          OnButtonHold();
          _heldTime = 0;
        }
      }
    }

    /// <summary>
    /// Activates only while the button is down, unless forceSelect is passed.
    /// </summary>
    public void SelectCard(bool forceSelect = false)
    {
      if (_buttonDown || forceSelect)
        ActivateAbilityButton();
    }

    /// <summary>
    /// The release and queued active animations, the cleared _pointerIn and the audio all run even
    /// when ActivateAbility turns the activation down.
    /// </summary>
    private void ActivateAbilityButton()
    {
      ActivateAbility();
      SetCurrentButtonState(AbilityButtonStates.RELEASE);
      SetCurrentButtonState(AbilityButtonStates.ACTIVE, true);
      _pointerIn = false;
      _AudioController.Play();
    }
    /// <summary>
    /// Returns "0" before Init has stored a controller, and returns the cached _lastPower unchanged
    /// when the view has no power text. In battle mode it uses the preview value and colours the
    /// text against the preview's initial power: with initial 10 and output 12 the positive colour
    /// is used, with 8 the negative one. Outside battle mode the default colour is always used.
    /// </summary>
    protected override string GetPowerText()
    {
      if (_abilityController == null)
        return "0";

      if (_uiCardView.PowerText != null)
      {
        if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.BattleMode)
        { 
          var previewValue = GameplayUtility.GetAbilityPowerValuePreview(_abilityController);
          _hasFocus = previewValue.Focused;

          // The check has to run before _lastPower is overwritten below, or the pulse would never
          // fire.
          if (previewValue.OutputPower != _lastPower)
            TriggerPowerTextAnimation();

          _lastInitialPower = previewValue.InitialPower;
          _lastPower = previewValue.OutputPower;
                
          if (_lastPower > _lastInitialPower)
            _uiCardView.PowerText.faceColor = _PositivePowerValueColor;
          else if (_lastPower < _lastInitialPower)
            _uiCardView.PowerText.faceColor = _NegativePowerValueColor;
          else
            _uiCardView.PowerText.faceColor = _DefaultPowerValueColor;
        }
        else
        {
          _lastPower = GameplayUtility.GetAbilityPowerValue(_abilityController);
          _uiCardView.PowerText.faceColor = _DefaultPowerValueColor;
        }
      }

      return _lastPower.ToString();
    }

    private void TriggerPowerTextAnimation()
    {
      if (_uiCardView == null || _uiCardView.PowerTextAnimation == null)
        return;

      _uiCardView.PowerTextAnimation.Stop();
      _uiCardView.PowerTextAnimation.Play(TEXT_PULSE_ANIMATION);
    }

    /// <summary>
    /// In battle mode with a non-zero initial power, the colour follows a comparison result of -1
    /// or 1, and any other result gives the default colour. In every other case, including battle
    /// mode with an initial power of 0, power is compared directly with _initialPowerValue.
    /// </summary>
    private Color GetPowerColor(float power)
    {
      if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.BattleMode && _abilityController.InitialPowerValue != 0)
      {
        var stat = GameplayUtility.GetStatsComparisonToInitial(_player, _abilityController);
        if (stat == -1)
          return _NegativePowerValueColor;
        if (stat == 1)
          return _PositivePowerValueColor;
      }
      else
      {
        if (power > _initialPowerValue)
          return _PositivePowerValueColor;
        if (power < _initialPowerValue)
          return _NegativePowerValueColor;
      }
      return _DefaultPowerValueColor;
    }

    /// <summary>
    /// After the base popup opens, the HUD is told the hold has ended.
    /// </summary>
    protected override void ShowCardPopup()
    {
      base.ShowCardPopup();

      if (_battleHud != null)
        _battleHud.OnAbilityButtonHeld(false, this);
    }

    public bool CanClick()
    {
      return _allowInput && !_isFading && _activatable;
    }

    /// <summary>
    /// Clears the hold state first so that a pending hold or release can't fire during the fade. A
    /// pressed button plays its release animation before the fade starts. onComplete runs between
    /// fade-out and fade-in.
    /// </summary>
    public void ToggleFade(Action onComplete)
    {
      _isFading = true;
      _heldTime = 0;
      _buttonDown = false;

      if (_currentButtonState == AbilityButtonStates.DOWN)
      {
        StartCoroutine(_uiCardView.ButtonAnimator.PlayWithCallback("AbilityButtonRelease2", () =>
        {
          _currentButtonState = AbilityButtonStates.RELEASE;
          PlayButtonFadeTransition(onComplete);
        }));
      }
      else
        PlayButtonFadeTransition(onComplete);
    }

    /// <summary>
    /// Has three outcomes, passed as (manaDim, interactable). It gives (false, true) when the class
    /// can use the ability on the player's own turn, (true, false) when the ability is usable in
    /// this phase but not by the class or not now, and (false, false) otherwise.
    /// </summary>
    public void UpdateInteractiveState()
    {
      if (_player == null)
        return;

      if (LockInteraction)
      {
        SetInteractable(false, false);
      }else
      if (_abilityController.CanUse(_player) && (_player.ActionPhase == ActorController.ActionPhases.PLAYER_ACTIONS) && (_player.ActorState != ActorController.ActorStates.USING_ABILITY))
      {
        if (_player.ActorClass.CanUseAbility(_abilityController) && (ActorController.CurrentTurn == _player))
          SetInteractable(false, true);
        else
          SetInteractable(true, false);
      }
      else
        SetInteractable(false, false);
    }

    /// <summary>
    /// Returns early when both flags match the cache, unless forceUpdate is passed, so the power
    /// text, focus and glow are only refreshed on a change.
    /// </summary>
    public void SetInteractable(bool manaDim, bool interactable, bool forceUpdate = false)
    {
      // Reject if nothing changed
      if (manaDim == _lastManaDim && interactable == _lastInteractable && !forceUpdate)
        return;
      
      // Capture and update interaction state
      _lastManaDim = manaDim;
      _lastInteractable = interactable;

      // Update power text color
      UpdatePowerText();

      _hasFocus = false;
      // LION focuses only with no SpecialAdd and enough special, for example cost 3 against 5
      // current. TINMAN never focuses. OPHELIA, SCARECROW and JACK focus when the ability has a
      // special the class can activate. Any other class stays unfocused.
      switch (_abilityData.Class)
      {
        case GameplayCommon.ClassTypes.LION:
          if (_abilityData.SpecialAdd > 0)
            _hasFocus = false;
          else
          {
            _hasFocus = _abilityData.SpecialCost <= _player.CurrentSpecial;
            break;
          }
          break;
        case GameplayCommon.ClassTypes.TINMAN:
          _hasFocus = false;
          break;
        case GameplayCommon.ClassTypes.OPHELIA:
        case GameplayCommon.ClassTypes.SCARECROW:
        case GameplayCommon.ClassTypes.JACK:
          if (_player.ActorClass.AbilityHasSpecial(_abilityController) && _player.ActorClass.CanActivateSpecial())
            _hasFocus = true;
          break;
      }

      // Configure card overlay
      if (interactable && !manaDim && _player.ActorClass.CanUseAbility(_abilityController) && ActorController.CurrentTurn == _player)
      {
        SetCardState(CardStates.ACTIVE);
        SetCurrentButtonState(AbilityButtonStates.ACTIVE);
        _uiCardView.GlowAnimator.SetBoolIgnore("Glow", true);
        _uiCardView.GlowAnimator.SetBoolIgnore("Focus", _hasFocus);
        _activatable = true;
      }
      else
      {
        SetCardState(CardStates.INACTIVE);
        _uiCardView.GlowAnimator.SetBoolIgnore("Glow", false);
        _uiCardView.GlowAnimator.SetBoolIgnore("Focus", false);
        _activatable = false;
      }
    }

    /// <summary>
    /// Needs both _activatable and BattleManager's approval. Only after the HUD is notified is the
    /// card set inactive.
    /// </summary>
    public void ActivateAbility()
    {
      if (!_activatable)
        return;

      if (BattleManager.Instance.CanActorActivateAbility(_player, _abilityController))
      {
        AudioManager.Instance.PlayFromAudioBank("battle_ability_button");
        if (_battleHud != null)
          _battleHud.OnSelectAbility(_abilityController, this);

        SetCardState(CardStates.INACTIVE);
      }
    }

    /// <summary>
    /// Plays out-animation, then onComplete, then in-animation. Interactive state is re-evaluated
    /// at the end because the turn or resources may have changed during the fade.
    /// </summary>
    private void PlayButtonFadeTransition(Action onComplete)
    {
      _isFading = true;
      StartCoroutine(_uiCardView.ButtonAnimator.PlayWithCallback("AbilityButtonOut2",
        () =>
        {
          if (onComplete != null)
            onComplete.Invoke();
          StartCoroutine(_uiCardView.ButtonAnimator.PlayWithCallback("AbilityButtonIn2",
            () =>
            {
              _isFading = false;
              SetCurrentButtonState(AbilityButtonStates.ACTIVE);
              UpdateInteractiveState();
            }));
        }));
    }

    /// <summary>
    /// Presses are ignored while the AI controls the player. Unlike the base handler, this sets
    /// _pointerIn itself, resets the hold timer and tells the HUD a hold started.
    /// </summary>
    protected override void OnButtonPointerDown()
    {
      if (!_allowInput || _isFading || _player == null || _player.AIActive)
        return;

      _buttonDown = true;
      _pointerIn = true;
      _heldTime = 0;

      SetCurrentButtonState(AbilityButtonStates.DOWN);

      if (_battleHud != null)
        _battleHud.OnAbilityButtonHeld(true, this);
    }

    /// <summary>
    /// On the early path, the HUD is only told the hold ended when the pointer has left. In a
    /// tutorial the Unity Button's onClick is invoked before selection, so tutorial listeners see
    /// the tap.
    /// </summary>
    protected override void OnButtonPointerUp()
    {
      _heldTime = 0;
      if (_isFading || !_allowInput || !_pointerIn)
      {
        if (!_pointerIn && _battleHud != null)
          _battleHud.OnAbilityButtonHeld(false, this);

        _buttonDown = false;
        return;
      }

      if (BELNEZA.FTE.FtueManager.Instance.InTutorial)
      {
        var button = GetComponent<UnityEngine.UI.Button>();
        if (button != null && button.onClick != null)
          button.onClick.Invoke();
      }

      SelectCard();

      _buttonDown = false;

      if (_battleHud != null)
        _battleHud.OnAbilityButtonHeld(false, this);
    }

    /// <summary>
    /// Unlike the base handler, this always resets the hold timer and leaves _buttonDown set, so
    /// re-entering brings back the DOWN state through OnButtonPointerEnter.
    /// </summary>
    protected override void OnButtonPointerExit()
    {
      if (_pointerIn)
      {
        SetCurrentButtonState(AbilityButtonStates.RELEASE);
        SetCurrentButtonState(AbilityButtonStates.ACTIVE, true);
      }

      _pointerIn = false;
      _heldTime = 0.0f;
    }

    /// <summary>
    /// Does something only when popups are allowed. Clearing _buttonDown stops the following
    /// release from also selecting the card.
    /// </summary>
    private void OnButtonHold()
    {
      if (BELNEZA.FTE.FtueManager.Instance.ShowPopups)
      {
        ShowCardPopup();

        _buttonDown = false;
        SetCurrentButtonState(AbilityButtonStates.RELEASE);
        SetCurrentButtonState(AbilityButtonStates.ACTIVE, true);

        if (_battleHud != null)
          _battleHud.OnAbilityButtonHeld(false, this);
      }
    }

    public AbilityController GetAbilityController()
    {
      return _abilityController;
    }
  }
}
