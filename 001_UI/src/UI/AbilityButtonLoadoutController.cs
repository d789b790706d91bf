/*
 * Drives an ability card button on the loadout screen, where pressing and releasing the card opens
 * its popup instead of using it. It passes the start and end of a hold to the
 * EquipLoadoutController given to Init, and reports the card to it when the popup opens or the
 * card data changes. The state overrides set the Upgrade and New glow flags, and Init and Refresh
 * clear them once the card no longer qualifies. The equip effect listens for two game events that
 * stop it, and those listeners are removed when it stops or the object is destroyed.
 */
using BELNEZA.Events;
using BELNEZA.FTE;

namespace UI
{
  public class AbilityButtonLoadoutController : AbilityButtonView
  {
    protected EquipLoadoutController _layoutController;

    /// <summary>
    /// Glow flags are only cleared here; setting them true is left to SetCardStateNew and
    /// SetCardStateUpgradeable.
    /// </summary>
    public void Init(ICard iCardData, EquipLoadoutController loadoutController)
    {
      base.Init(iCardData, CardMode.LOADOUT);
      _layoutController = loadoutController;

      if (!IsCardUpgradeable())
        _uiCardView.GlowAnimator.SetBool("Upgrade", false);

      if (!IsCardNew())
        _uiCardView.GlowAnimator.SetBool("New", false);
    }

    /// <summary>
    /// The base handler may refuse the press, so the hold is only reported when _buttonDown
    /// actually became true.
    /// </summary>
    protected override void OnButtonPointerDown()
    {
      base.OnButtonPointerDown();
      
      if (_buttonDown)
        _layoutController.OnAbilityButtonHeld(true, this);
    }

    /// <summary>
    /// The check and the hold report must come before the base call, which clears _buttonDown. The
    /// popup opens only if the pointer is still over the card.
    /// </summary>
    protected override void OnButtonPointerUp()
    {
      if (!_allowInput || !_buttonDown)
        return;

      _layoutController.OnAbilityButtonHeld(false, this);
      base.OnButtonPointerUp();

      if (_pointerIn)
        ShowCardPopup();
    }

    /// <summary>
    /// Reports the card with a third argument of false, which OnCardUpdate leaves out. In a
    /// tutorial it also invokes the Unity Button's onClick.
    /// </summary>
    protected override void ShowCardPopup()
    {
      base.ShowCardPopup();

      if (_layoutController != null)
        _layoutController.OnTrayAbilityUpdated(_iCardData.Id(), _iCardData, false);

      if (FtueManager.Instance.InTutorial)
      {
        var button = GetComponent<UnityEngine.UI.Button>();
        if (button != null && button.onClick != null)
          button.onClick.Invoke();
      }
    }

    public override void OnCardUpdate(ICard ability)
    {
      base.OnCardUpdate(ability);

      if (_layoutController != null)
        _layoutController.OnTrayAbilityUpdated(ability.Id(), ability);
    }

    protected override void SetCardStateNew()
    {
      base.SetCardStateNew();
      _uiCardView.GlowAnimator.SetBool("New", true);
    }

    protected override void SetCardStateUpgradeable()
    {
      base.SetCardStateUpgradeable();
      _uiCardView.GlowAnimator.SetBool("Upgrade", true);
    }

    /// <summary>
    /// The glow flags are cleared before the base refresh runs.
    /// </summary>
    public override void Refresh()
    {
      if (!IsCardUpgradeable())
        _uiCardView.GlowAnimator.SetBool("Upgrade", false);

      if (!IsCardNew())
        _uiCardView.GlowAnimator.SetBool("New", false);
      base.Refresh();
    }

    /// <summary>
    /// Shows and plays the replace glow when focus is true, and hides it otherwise.
    /// </summary>
    public void Highlight(bool focus)
    {
      if (focus)
      {
        _uiCardView.ReplaceGlow.gameObject.SetActive(true);
        _uiCardView.ReplaceGlow.Play();
      }
      else
        _uiCardView.ReplaceGlow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Listeners are registered only when the effect exists. StopEquipEC removes both, so the
    /// effect stops on whichever event comes first.
    /// </summary>
    public void PlayEquipFX()
    {
      if (_uiCardView.EquipFX != null)
      {
        _uiCardView.EquipFX.PlayEC();

        GameEventsManager.Instance.RegisterListener("CARD_POPUP_ENABLED", StopEquipEC);
        GameEventsManager.Instance.RegisterListener("ON_QUIT_LOADOUT", StopEquipEC);
      }
    }

    private void StopEquipEC()
    {
      if (_uiCardView.EquipFX != null)
      {
        _uiCardView.EquipFX.StopEC();

        GameEventsManager.Instance.UnregisterListener("CARD_POPUP_ENABLED", StopEquipEC);
        GameEventsManager.Instance.UnregisterListener("ON_QUIT_LOADOUT", StopEquipEC);
      }
    }

    /// <summary>
    /// Unregisters both listeners even if PlayEquipFX never registered them.
    /// </summary>
    private void OnDestroy()
    {
      GameEventsManager.Instance.UnregisterListener("CARD_POPUP_ENABLED", StopEquipEC);
      GameEventsManager.Instance.UnregisterListener("ON_QUIT_LOADOUT", StopEquipEC);
    }
  }
}
