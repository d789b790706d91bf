using UnityEngine;
using BELNEZA.Keystone.UI;
using TMPro;

namespace UI
{
	/// <summary>
	/// Stat row for a companion; its text fields are set by whoever uses the cell.
	/// </summary>
	public class CompanionStatCell : ScrollViewCell
	{
		// Component references
		public TextMeshProUGUI TargetTypeText;
		public TextMeshProUGUI HealthText;
	}
}
