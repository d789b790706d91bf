/*
 * Keeps one status icon per key under this transform for a target actor, using a mark-and-sweep
 * pass each time UpdatePropertyIcons runs. Every existing icon first gets inactive appended to its
 * GameObject name. Consumables from HazardManager and active properties from the actor's
 * PropertiesControl then reuse or create icons, keyed by affinity icon ID or by property family,
 * and strip that marker. Icons still marked afterwards, or already destroyed, are destroyed and
 * dropped from the dictionary; before Init the update does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using GameplayCommon;
using TMPro;
using static BELNEZA.AssetManager;

namespace UI
{
	// This is the controller to handle properties handleds by ActorPropertiesControl.
	// These properties are debuffs + buffs + etc

	public class PropertyIconsController : MonoBehaviour
	{
		private ActorController _target;
        private const string HIDDEN_ICON_FAMILY_ID = "hide";
        /// <summary>
        /// Maps an affinity icon ID or a property family to its icon GameObject. During an update,
        /// the GameObject name doubles as the active flag.
        /// </summary>
        private Dictionary<string, GameObject> _propertiesDict = new Dictionary<string, GameObject>();

        public void Init(ActorController t)
		{
			_target = t;
		}

		public void UpdatePropertyIcons()
		{
            if(_target == null)
            {
                return;
            }

            // Set all to inactive
            foreach (GameObject prop in _propertiesDict.Values)
            {
                if(prop == null)
                {
                    continue;
                }

                prop.name += "inactive";
            }

            // Update the properties that are active
            Dictionary<ActorPropertiesControl.ActiveProperty, int> activeConsumables = HazardManager.GetActiveComsumables(_target);
            // Only consumables flagged as affinity-icon properties get an icon; the others pass
            // through this loop without effect. For each one, a value of 0 keeps the icon and
            // leaves its text untouched, -1 blanks the text, and any other value is written as is.
            foreach (ActorPropertiesControl.ActiveProperty infTap in activeConsumables.Keys)
            {
                var affinityIdLookUp = string.Empty;
                GameObject prop = null;
                var duration = -1;
                if (infTap.AffinityIconActiveProperty)
                {
                    if(HideOnHPBar(infTap.AffinityIconID))
                    {
                        continue;
                    }

                    affinityIdLookUp = infTap.AffinityIconID;
                    if(_propertiesDict.ContainsKey(affinityIdLookUp))
                    {
                        prop = _propertiesDict[affinityIdLookUp];
                        prop.name = prop.name.Replace("inactive", string.Empty);
                    }
                    else
                    {
                        // New icons are parented without keeping their world position and get
                        // their image from GameplayUtility.CreatePropertyIcon.
                        prop = UIManager.LoadPrefab("UI/Hud/StatusProperty", true);
                        if(prop != null)
                        {
                            prop.transform.SetParent(this.transform, false);
                        }

                        GameplayUtility.CreatePropertyIcon(affinityIdLookUp, prop.transform);
                        _propertiesDict.Add(affinityIdLookUp, prop);
                    }

                    if(activeConsumables[infTap] == 0)
                    {
                        prop.name = prop.name.Replace("inactive", string.Empty);
                        continue;
                    }

                    if(prop.GetComponentInChildren<TextMeshProUGUI>() != null)
                    {
                        if(activeConsumables[infTap] == -1)
                        {
                            prop.GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
                        }
                        else
                        {
                            prop.GetComponentInChildren<TextMeshProUGUI>().text = activeConsumables[infTap].ToString();
                        }
                    }

                    continue;
                }

                
            }

			// Affinity-icon properties are handled as in the consumable loop. Other properties are
			// grouped by Data.Family, skipping null entries, empty families and any family
			// containing hide.
			Dictionary<ActorPropertiesControl.ActiveProperty, int> actives = _target.PropertiesControl.GetActive();
			foreach (ActorPropertiesControl.ActiveProperty property in actives.Keys)
			{
                var affinityIdLookUp = string.Empty;
                GameObject go = null;
                var duration = -1;
                if (property.AffinityIconActiveProperty)
                {
                    if (HideOnHPBar(property.AffinityIconID))
                    {
                        continue;
                    }

                    affinityIdLookUp = property.AffinityIconID;
                    if (_propertiesDict.ContainsKey(affinityIdLookUp))
                    {
                        go = _propertiesDict[affinityIdLookUp];
                        go.name = go.name.Replace("inactive", string.Empty);
                    }
                    else
                    {
                        go = UIManager.LoadPrefab("UI/Hud/StatusProperty", true);
                        if (go != null)
                        {
                            go.transform.SetParent(this.transform, false);
                        }

                        GameplayUtility.CreatePropertyIcon(affinityIdLookUp, go.transform);
                        _propertiesDict.Add(affinityIdLookUp, go);
                    }

                    if (actives[property] == 0)
                    {
                        go.name = go.name.Replace("inactive", string.Empty);
                        continue;
                    }

                    if (go.GetComponentInChildren<TextMeshProUGUI>() != null)
                    {
                        if (actives[property] == -1)
                        {
                            go.GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
                        }
                        else
                        {
                            go.GetComponentInChildren<TextMeshProUGUI>().text = actives[property].ToString();
                        }
                    }

                    continue;
                }


                if (property == null || property.Property == null || property.Data == null || string.IsNullOrEmpty(property.Data.Family))
                {
					continue;
				}
                
                if(property.Data.Family.Contains(HIDDEN_ICON_FAMILY_ID))
                {
                    continue;
                }

                affinityIdLookUp = property.Data.Family;
                if (_propertiesDict.ContainsKey(affinityIdLookUp))
                {
                    // For a family that already has an icon, duration becomes the largest
                    // remaining turn count among its properties, each being the stored value minus
                    // the target's turn count. For example, stored values 7 and 9 at turn 5 give
                    // 4.
                    go = _propertiesDict[affinityIdLookUp];

                    // Get the highest duration among this family
                    List<ActorPropertiesControl.ActiveProperty> props = _target.PropertiesControl.GetProperties(affinityIdLookUp);
                    foreach(ActorPropertiesControl.ActiveProperty actPro in props)
                    {
                        if(actives[actPro] - _target.TurnCount > duration)
                        {
                            duration = actives[actPro] - _target.TurnCount;
                        }
                    }
                }

                if (go == null)
				{
					// Create new if it doesn't exist
					if (_propertiesDict.ContainsKey(property.Data.Family))
					{
						go = _propertiesDict[property.Data.Family];
					}
					else
					{
						go = UIManager.LoadPrefab("UI/Hud/StatusProperty", true);
                        if (go != null)
                        {
                            go.transform.SetParent(this.transform, false);
                        }

                        GameplayUtility.CreatePropertyIcon(affinityIdLookUp, go.transform);
						_propertiesDict.Add(property.Data.Family, go);
					}
				}

                // Remaining turns for this property, raised to the family maximum when that is
                // higher. BUFF and DEBUFF counts are then shown one higher unless they are -1, so
                // 2 remaining turns reads 3; other property types only turn 0 into 1.
                int count = actives[property] - _target.TurnCount;
                if(duration > count)
                {
                    count = duration;
                }

                //Water guard, counts debuff show the correct duration

                if(property.Data.PropertyType != PropertyTypes.BUFF && property.Data.PropertyType != PropertyTypes.DEBUFF)
                {
                    count = count == 0 ? 1 : count;
                } else if(count != -1)
                {
                    count++;
                }
                        


                // Set inactive icons back to active
                if (count != 0)
				{
					go.name = go.name.Replace("inactive", string.Empty);

				}
                
				// Update duration
				if (go != null && go.GetComponentInChildren<TextMeshProUGUI>() != null)
				{
					// Negative counts show no number.
					go.GetComponentInChildren<TextMeshProUGUI>().text = count >= 0 ? count.ToString() : string.Empty; 
				}

                
            }

			// Clean up
			List<string> deleteIconsFromList = new List<string>();
			// Keys are collected first and removed in a second loop, because a Dictionary cannot
			// be changed while it is enumerated. A null entry here is an icon already destroyed
			// elsewhere, as Unity's overloaded null check reports.
			foreach (var key in _propertiesDict.Keys)
			{
				if (_propertiesDict[key] == null || _propertiesDict[key].name.Contains("inactive"))
				{
					deleteIconsFromList.Add(key);
				}
			}

			foreach (var family in deleteIconsFromList)
			{
				if (!_propertiesDict.ContainsKey(family)) { continue; }
				Object.Destroy(_propertiesDict[family]);
				_propertiesDict.Remove(family);
			}

			// With neither consumables nor active properties left, every remaining icon is
			// destroyed and the dictionary is emptied.
			if (actives.Count <= 0 && activeConsumables.Count <= 0)
			{
				if (_propertiesDict.Count > 0 || actives.Count > 0 || activeConsumables.Count > 0)
				{
					foreach (GameObject go in _propertiesDict.Values)
					{
						Object.Destroy(go);
					}
					_propertiesDict.Clear();
				}
			}
		}

        /// <summary>
        /// Show and Hide only set the alpha of each CanvasGroup found, leaving GameObjects active.
        /// GetComponentsInChildren without arguments includes this object and skips inactive
        /// children.
        /// </summary>
        public void Show()
        {
            var group = GetComponentsInChildren<CanvasGroup>();
            foreach(CanvasGroup cg in group)
            {
                cg.alpha = 1;
            }
        }

        public void Hide()
        {
            var group = GetComponentsInChildren<CanvasGroup>();
            foreach (CanvasGroup cg in group)
            {
                cg.alpha = 0;
            }
        }

        // Only absorb, null and potion icons are shown on the Hp bar; the others are hidden
        private bool HideOnHPBar(string family)
        {
            // Matching is by substring, so any family containing potion anywhere in its name is
            // shown.
            if (family.Contains("absorb_") || family.Contains("null_") || family.Contains("potion"))
            {
                return false;
            }

            return true;
        }
    }
}
