using UnityEngine;
using UnityEngine.UI;


namespace UI
{	
	public class IconWidgetBaseController : MonoBehaviour
	{
	    public Image Icon;
			
	    // For setting image based on path. We need to check for null
	    public void SetIcon(string path)
	    {
	        // The sprite arrives later; a missing sprite only logs and keeps the previous one.
	        UIManager.LoadSpriteAsync(path, (sprite) =>
	            {
	                if (sprite == null)
	                {
	                    Debug.LogError("Icon at path is null: " + path);
	                }
	                else
	                {
	                    Icon.sprite = sprite;
	                }
	            });
	    }
	}
}
