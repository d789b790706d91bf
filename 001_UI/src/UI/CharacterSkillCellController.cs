/*
 * Displays one talent ability cell in the skill scroll view by copying a prepared TalentCellConfig
 * into its icon and text fields, with the level prefixed by "Level ".
 */
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CharacterSkillCellController : ScrollViewCell
    {
        public Image AbilityIcon;
        public TMPro.TextMeshProUGUI Level;
        public TMPro.TextMeshProUGUI AbilityName;
        public TMPro.TextMeshProUGUI Description;


        public void Init(CharacterManagementSkillController.TalentCellConfig config)
        {
            AbilityIcon.sprite = config.Icon;
            Level.text = "Level " + config.Level;
            AbilityName.text = config.Name;
            Description.text = config.Description;
        }
    }
}
