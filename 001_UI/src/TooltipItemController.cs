using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages options regarding to items in the dynamic tooltip window
/// </summary>
/// 
public class TooltipItemController : MonoBehaviour
{

	/// <summary>Text which is displayed in the window</summary>
	public TextMeshProUGUI ItemText;
	/// <summary>Icon which is displayed in the window when requested</summary>
	public Image ItemIcon;
	/// <summary>Combined Text-Image field which is displayed in the window</summary>
    public TextMeshProUGUI TextWithIcon;
	/// <summary>A line which will appear between each window</summary>
    public GameObject Line;
	/// <summary>Rect transform of the custom window</summary>
    public RectTransform RectTransform;
	/// <summary>Layout element of the custom window</summary>
    public LayoutElement LayoutElement;
	
	/// <summary>
	/// Configuration for Items in the window
	/// </summary>
	public class Config
	{
		/// <summary>Checks whether or not the content is text only</summary>
		public bool TextOnly;
		/// <summary>Icon to add to the window when applicable</summary>
		public Sprite Icon;
		/// <summary>Text to add to the window when applicable</summary>
		public string ItemText;
	}


	/// <summary>
	/// Sets up the item
	/// </summary>
	/// <param name="config">Configuration for the item</param>
	/// <param name="preferredWidth">Expected width of the window</param>
	/// <param name="preferredHeight">Expected height of the window</param>
	/// <param name="lastItem">flag to check if the item is the last that will appear</param>
	public void SetUpItem(Config config, float preferredWidth, float preferredHeight, bool lastItem)
	{
		// Size is set before content so the layout gets the preferred size the caller worked out.
		LayoutElement.preferredWidth = preferredWidth;
		LayoutElement.preferredHeight = preferredHeight;

		// Text only and icon with text use different text fields; only the one in use is active.
		if (config.TextOnly)
		{
			ItemText.text = config.ItemText;
			ItemText.gameObject.SetActive(true);
			ItemIcon.gameObject.SetActive(false);
			TextWithIcon.gameObject.SetActive(false);
		}
		else
		{
			ItemIcon.sprite = config.Icon;
			TextWithIcon.text = config.ItemText;
			ItemText.gameObject.SetActive(false);
			ItemIcon.gameObject.SetActive(true);
			TextWithIcon.gameObject.SetActive(true);
		}

		// The divider is only ever hidden here, so a reused item that was last keeps no line.
		if (lastItem)
		{
			Line.SetActive(false);	
		}
	}
}
