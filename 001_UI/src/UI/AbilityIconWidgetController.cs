/*
 * Fills an ability icon slot from an Ability. Init shows the rarity badge, a ring frame and the
 * ability's own icon. InitEmpty shows an empty ring with the lock overlay on or off. The rarity,
 * frame and lock fields are null-checked, so a prefab may leave any of them out, but both methods
 * write the inherited Icon image.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Model;
using static BELNEZA.AssetManager;
using BELNEZA;

namespace UI
{
    public class AbilityIconWidgetController : IconWidgetBaseController
    {
        #region UI Properties
        public Image RarityItem;
        public Image FrameItem;

        public GameObject LockItem;

        #endregion
        #region Public Methods
        public void Init(Ability ability)
        {
            if (RarityItem != null)
            {
                this.RarityItem.gameObject.SetActive(true);
                // The rarity value is appended straight to the path, so rarity 3 loads
                // "UI/CommonIcons/Card/icon_rarity_03".
                RarityItem.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_rarity_0" + ability.GetAbilityData().Rarity, false, AssetStorage.TEMPORARY);
            }
         
            if (FrameItem != null)
            {
                FrameItem.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/card_ring", false, AssetStorage.TEMPORARY);
            }


            if (LockItem != null)
            {
                LockItem.SetActive(false);
            }


            // Ability icons are prefabs in the icon bundle named by ability Id. When none exists
            // for this Id the placeholder prefab is loaded, and the sprite is copied from that
            // prefab's Image component.
            GameObject sprite = AssetManager.Instance.LoadAsset("AbilityIcons_Bundle/" + ability.Id + ".prefab") as GameObject;
            if (sprite == null)
            {
                sprite = AssetManager.Instance.LoadAsset("AbilityIcons_Bundle/placeholder_ability_1.prefab") as GameObject;
            }
            this.Icon.sprite = sprite.GetComponent<Image>().sprite;
        }

        /// <summary>
        /// The locked flag only toggles the lock overlay. The rarity badge is hidden and the icon
        /// shows the ring background.
        /// </summary>
        public void InitEmpty(bool locked)
        {
            if (LockItem != null)
            {
                LockItem.SetActive(locked);
            }

            if (RarityItem != null)
            {
                this.RarityItem.gameObject.SetActive(false);
            }
         
            if (FrameItem != null)
            {
                FrameItem.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/card_ring_empty", false, AssetStorage.TEMPORARY);
            }

          

            this.Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/card_ring_bg", false, AssetStorage.TEMPORARY);
        }

        #endregion
    }
}
