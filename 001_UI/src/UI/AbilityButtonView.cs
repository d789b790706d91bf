/*
 * Provides the shared button behaviour for ability cards. It turns Unity pointer events into
 * virtual handlers, tracks press and hover, and maps three button states onto named animations on
 * the card's button animator. SetCurrentButtonState ignores repeats and plays the release only
 * while the down animation is still playing. Callers pair RELEASE with a queued ACTIVE so the idle
 * animation follows the release. It also fills in the frame, power icon and level text, and builds
 * power text showing any upgrade gain.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI
{
  public class AbilityButtonView : AbilityBase, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
  {
    #region Enums

    public enum AbilityButtonStates
    {
      ACTIVE,
      DOWN,
      RELEASE
    }

    #endregion Enums

    #region Fields

    /// <summary>
    /// Holds the last requested state. It defaults to ACTIVE, the first enum value, so a first
    /// request for ACTIVE plays no animation.
    /// </summary>
    protected AbilityButtonStates _currentButtonState;

    protected bool _buttonDown;
    protected bool _pointerIn;

    #endregion Fields

    /// <summary>
    /// A reused card that still shows the pressed animation gets a release with a queued active
    /// animation.
    /// </summary>
    public override void Init(ICard ability, CardMode cardMode)
    {
      base.Init(ability, cardMode);

      if (_uiCardView.ButtonAnimator.IsPlaying("AbilityButtonDown2"))
      {
        SetCurrentButtonState(AbilityButtonStates.RELEASE);
        SetCurrentButtonState(AbilityButtonStates.ACTIVE, true);
      }
      else
        SetCurrentButtonState(AbilityButtonStates.ACTIVE);
    }

    /// <summary>
    /// The power icon is only replaced when its sprite loads. The frame takes whatever LoadSprite
    /// returns. The level is formatted into a localized string.
    /// </summary>
    protected override void SetUpStaticViewElements()
    {
      base.SetUpStaticViewElements();

      if (_uiCardView.ButtonFrame != null)
        _uiCardView.ButtonFrame.sprite = UIManager.LoadSprite(_iCardData.ButtonFramePath());

      if (_uiCardView.PowerIcon != null)
      {
        var powerIcon = UIManager.LoadSprite(_iCardData.PowerIconPath());
        if (powerIcon != null)
          _uiCardView.PowerIcon.sprite = powerIcon;
      }

      if (_uiCardView.LevelText != null)
        _uiCardView.LevelText.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEVEL_NUM"), _iCardData.Level());

      _uiCardView.RarityGem.ToggleGlow(false);
    }

    /// <summary>
    /// Update ability power value
    /// </summary>
    protected override string GetPowerText()
    {
      // Shows the absolute initial power, plus the green gain when the card is upgradeable.
      // Initial 8 with next-level power 11 gives "8" followed by " +3" in green, and an initial
      // power of -5 shows as "5".
      string text = Mathf.Abs(_initialPowerValue).ToString();

      if (IsCardUpgradeable())
      {
        //Increased power from next level
        int powerDifference =_iCardData.GetPowerForNextLevel() - _initialPowerValue;
        text += "<#" + BELNEZA.Keystone.UI.ColorUtil.ColorToHex(Color.green) + "> +" + powerDifference + "</color>";
      }

      return text;
    }

    /// <summary>
    /// Returns at once when the state is unchanged. playQueued waits for the current animation
    /// instead of cutting it off.
    /// </summary>
    protected virtual void SetCurrentButtonState(AbilityButtonStates state, bool playQueued = false)
    {
      if (_currentButtonState == state)
        return;

      switch (state)
      {
        case AbilityButtonStates.ACTIVE:
          if (playQueued)
            _uiCardView.ButtonAnimator.PlayQueued("AbilityButtonActive2");
          else
            _uiCardView.ButtonAnimator.Play("AbilityButtonActive2");
          break;
        case AbilityButtonStates.DOWN:
          if (playQueued)
            _uiCardView.ButtonAnimator.PlayQueued("AbilityButtonDown2");
          else
            _uiCardView.ButtonAnimator.Play("AbilityButtonDown2");
          break;
        case AbilityButtonStates.RELEASE:
          // The release animation plays only while the down animation is still running; otherwise
          // the state is just recorded.
          if (_uiCardView.ButtonAnimator.IsPlaying("AbilityButtonDown2"))
          {
            if (playQueued)
              _uiCardView.ButtonAnimator.PlayQueued("AbilityButtonRelease2");
            else
              _uiCardView.ButtonAnimator.Play("AbilityButtonRelease2");
          }
          break;
      }

      _currentButtonState = state;
    }

    /// <summary>
    /// Active, New and Upgradeable all use the same status animation here; the loadout subclass
    /// adds glow flags for the last two.
    /// </summary>
    protected override void SetCardStateActive()
    {
      _uiCardView.StateAnimator.Play("AbilityStatusGroupActive");
    }

    protected override void SetCardStateInactive()
    {
      _uiCardView.StateAnimator.Play("AbilityStatusGroupDisabled");
    }

    protected override void SetCardStateNew()
    {
      _uiCardView.StateAnimator.Play("AbilityStatusGroupActive");
    }

    protected override void SetCardStateUpgradeable()
    {
      _uiCardView.StateAnimator.Play("AbilityStatusGroupActive");
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      OnButtonPointerDown();
    }
    public void OnPointerUp(PointerEventData eventData)
    {
      OnButtonPointerUp();
    }
    public void OnPointerExit(PointerEventData eventData)
    {
      OnButtonPointerExit();
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
      OnButtonPointerEnter();
    }

    /// <summary>
    /// Does not set _pointerIn, which relies on OnButtonPointerEnter.
    /// </summary>
    protected virtual void OnButtonPointerDown()
    {
      if (!_allowInput)
        return;
     

      _buttonDown = true;

      SetCurrentButtonState(AbilityButtonStates.DOWN);
    }

    /// <summary>
    /// Clears _buttonDown so a later exit and re-enter doesn't bring back DOWN.
    /// </summary>
    protected virtual void OnButtonPointerUp()
    {
      if (!_allowInput || !_buttonDown)
        return;

      _buttonDown = false;

      SetCurrentButtonState(AbilityButtonStates.RELEASE);
      SetCurrentButtonState(AbilityButtonStates.ACTIVE, true);
    }

    /// <summary>
    /// Does nothing unless the pointer was inside, so the release animation doesn't play twice.
    /// </summary>
    protected virtual void OnButtonPointerExit()
    {
      if (!_pointerIn)
        return;

      SetCurrentButtonState(AbilityButtonStates.RELEASE);
      SetCurrentButtonState(AbilityButtonStates.ACTIVE, true);
      _pointerIn = false;
    }

    /// <summary>
    /// Re-entering while still pressed brings back the DOWN animation.
    /// </summary>
    protected virtual void OnButtonPointerEnter()
    {
      _pointerIn = true;
      if (_buttonDown)
        SetCurrentButtonState(AbilityButtonStates.DOWN);
    }
  }
}
