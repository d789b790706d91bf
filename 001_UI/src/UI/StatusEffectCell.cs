/*
 * Scroll view cell holding image and text references for one status effect, with no logic of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Keystone.UI;

namespace UI
{
	public class StatusEffectCell : ScrollViewCell
	{
		// Component references
		public Image ModifierIcon;
		public Image Icon;
		public TextMeshProUGUI Name;
		public TextMeshProUGUI Description;
		public TextMeshProUGUI Cooldown;
	}
}
