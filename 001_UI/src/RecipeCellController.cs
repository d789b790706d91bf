/*
 * Fills one recipe cell: it loads the sprite for the id into temporary asset storage and shows
 * progress as have/needed, for example 3/5.
 */
using static BELNEZA.AssetManager;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// <para>UI Component that is used in RecipeDetailsController.</para>
/// </summary>
public class RecipeCellController : MonoBehaviour
{
	public Image Icon;
	public TextMeshProUGUI Level;
	public GameObject Locked;

    public void Init(string id, int have, int needed)
    {
        Icon.sprite = UIManager.LoadSprite(id, false, AssetStorage.TEMPORARY);
        Level.text = have + "/" + needed;
    }
}
