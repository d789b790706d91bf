/*
 * Displays one companion ability: Init rebuilds the icon from a family ID and sets name,
 * description and attack-type text, skipping any reference left unassigned.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine.UI;

namespace UI
{
	public class CompanionAbilityCell : ScrollViewCell
	{
		// Component references
		[SerializeField]
		private Image _Icon;
		[SerializeField]
		private TextMeshProUGUI _Name;
		[SerializeField]
		private TextMeshProUGUI _Description;
		[SerializeField]
		private TextMeshProUGUI _AttackType;

		public void Init(string familyID, string name, string description, string attackType)
		{
			// Initialize the UI
			if (this._Icon != null)
			{
				// The Image's own graphic is turned off and earlier icon children are destroyed,
				// so the icon created under the same transform replaces the previous one.
				this._Icon.GetComponent<Image>().enabled = false;
				for (int i = 0; i < this._Icon.transform.childCount; i++)
				{
					GameObject.Destroy(this._Icon.transform.GetChild(i).gameObject);
				}
				GameplayUtility.CreatePropertyIcon(familyID, this._Icon.transform);
			}
			if (this._Name != null)
			{
				this._Name.text = name;
			}
			if (this._Description != null)
			{
				this._Description.text = description;
			}
			if (this._AttackType != null)
			{
				this._AttackType.text = attackType;
			}
		}
	}
}
