/*
 * Holds references to the visual parts of a card or card button, and picks which card prefab to
 * load for a card type and a view class. GetCardPrefab compares the exact runtime type of
 * abilityBase, so subclasses of the listed classes do not match and get null.
 */
using System;
using Assets.Scripts.Common.UI;
using Cardificer;
using Facebook.Unity;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UICard : MonoBehaviour
    {
        public Image AbilityImage;
        public AbilityRarityGem RarityGem;
        public GameObject ManaObj;
        public TMPro.TextMeshProUGUI ManaText;
        
        public GameObject AffinityObj;
        public Image AffinityImage;
        
        public TMPro.TextMeshProUGUI PowerText;
        public Animation PowerTextAnimation;
        
        public Image GlowImage;
        public Animation StateAnimator;

        public GameObject NewLabelObj;
        public GameObject StatusIconPrefab;

        public TMPro.TextMeshProUGUI CardNameText;
        public TMPro.TextMeshProUGUI LevelText;
        
        public Image CardBackground;
        public Image CardRing;

        public TMPro.TextMeshProUGUI NotFoundTxt;

        public GameObject InventoryCountObj;
        public TMPro.TextMeshProUGUI InventoryCountTxt;
        
        
        public GameObject HideProgressBarObj;
        public AbilityProgressBarController AbilityProgressBar;

        public GameObject EquippedContainer;

        public Animation ButtonAnimator;
        public Image ButtonFrame;
        public Animator GlowAnimator;
        public Image PowerIcon;
        public Animation ReplaceGlow;
        public FXUIController EquipFX;
        public GameObject InStoreBanner;

        internal ICardType CurrentCardType;
        
        /// <summary>
        /// Card-style classes load the Card_ prefabs and button-style classes load the Button_
        /// prefabs. ABILITY picks the Ability variant, and every other card type picks the
        /// Companion variant. abilityBase must not be null, because GetType is called on it.
        /// </summary>
        public static GameObject GetCardPrefab(ICardType cardType, AbilityBase abilityBase)
        {
            GameObject cardPrefab = null;
            Type type = abilityBase.GetType();

            if (type == typeof(AbilityCardView) || type == typeof(AbilityCardButton) || type == typeof(AbilityCardDraggableController))
            {
                if (cardType == ICardType.ABILITY)
                {
                    cardPrefab = UIManager.LoadPrefab("UI/7.0_Abilities/Card_Ability");    
                }
                else
                {
                    cardPrefab = UIManager.LoadPrefab("UI/7.0_Abilities/Card_Companion");
                }

                return cardPrefab;
            }
            else if (type == typeof(AbilityButtonView) || type == typeof(AbilityButtonBattleController) || type == typeof(AbilityButtonLoadoutController))
            {
                if (cardType == ICardType.ABILITY)
                {
                    cardPrefab = UIManager.LoadPrefab("UI/7.0_Abilities/Button_Ability");    
                }
                else
                {
                    cardPrefab = UIManager.LoadPrefab("UI/7.0_Abilities/Button_Companion");    
                }
                
                return cardPrefab;
            }

            return cardPrefab;
        }
    }
}
