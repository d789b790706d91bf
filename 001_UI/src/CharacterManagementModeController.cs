using UnityEngine;

using System;

using static BELNEZA.AssetManager;
using BELNEZA.Client.Model;

/// <summary>
/// Scene side of the hero screen: owns the 3D hero view and keeps it in step with the HUD's
/// selection and evolutions. Lives on the CharacterManagementMode object and goes with it.
/// </summary>
public class CharacterManagementModeController : MonoBehaviour
{
    private GameObject _viewObject = null;
    private UI.CharacterViewController _view = null;

    public void Init(UI.CharacterManagementController hud, CharacterManagementMode.Config config, Action onLoaded)
    {
        _viewObject = UI.UIManager.LoadPrefab("UI/8.0_Character/CharacterViewController", true, true, AssetStorage.TEMPORARY);
        _view = _viewObject.GetComponent<UI.CharacterViewController>();

        // The HUD selects its first hero inside Init, so the view must exist before.
        hud.Init(config, OnCharacterSelected, OnCharacterEvolved);

        if (onLoaded != null)
        {
            onLoaded();
        }
    }

    private void OnCharacterSelected(Character character)
    {
        // -1 shows the hero at its current evolution.
        _view.OnCharacterSelected(character, -1);
    }

    private void OnCharacterEvolved(Character character, Action onSequenceComplete)
    {
        _view.OnCharacterEvolved(character, onSequenceComplete);
    }

    private void OnDestroy()
    {
        if (_viewObject != null)
        {
            Destroy(_viewObject);
        }
    }
}
