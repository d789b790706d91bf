/*
 * Gives an ability card view simple tap-to-inspect input. A press sets _buttonDown and _pointerIn,
 * leaving clears _pointerIn, and a release opens the card popup only while input is allowed and
 * the pointer is over the card. All drag operations share one static AbilityCardDragObject slot.
 */
using UnityEngine.EventSystems;

/// <summary>
/// Represents a card that renders the ability UI for battle and other
/// screens such as loadout.
/// </summary>
namespace UI
{
  public class AbilityCardButton : AbilityCardView, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
  {
    protected bool _buttonDown;
    protected bool _pointerIn;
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

    protected virtual void OnButtonPointerDown()
    {
      if (!_allowInput)
        return;


      _buttonDown = true;
      _pointerIn = true;
    }

    /// <summary>
    /// _buttonDown is cleared first so it resets even when the release is ignored. _buttonDown is
    /// not checked, so a release after merely entering still opens the popup.
    /// </summary>
    protected virtual void OnButtonPointerUp()
    {
      _buttonDown = false;

      if (!_allowInput || !_pointerIn)
        return;

      ShowCardPopup();
    }

    protected virtual void OnButtonPointerExit()
    {
       _pointerIn = false;
    }

    protected virtual void OnButtonPointerEnter()
    {
      _pointerIn = true;
    }
  }

  public class AbilityCardDraggableInstance
  {
    /// <summary>
    /// One static slot shared by all users; it starts null.
    /// </summary>
    public static AbilityCardDragObject DragObject = null;
  }
}
