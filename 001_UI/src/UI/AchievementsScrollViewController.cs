/*
 * Feeds a list of reward consumables to a ScrollView as its delegate. Init swaps in the list and
 * marks the view dirty, and the view then asks for the cell count and fills each cell through an
 * ItemCellWidgetController.
 */
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;

namespace UI
{
    public class AchievementsScrollViewController : MonoBehaviour, IScrollViewDelegate
    {
        [SerializeField]
        private ScrollView _ScrollView;

        private List<IConsumable> _rewards = new List<IConsumable>();

        private void Awake()
        {
            // Registering in Awake lets the view query CellCount and SetCell before Init runs; the
            // list starts empty, so that gives zero cells.
            _ScrollView.Delegate = this;
        }

        public void Init(List<IConsumable> rewards)
        {
            _rewards = rewards;
            _ScrollView.SetDirty();
        }

        public int CellCount()
        {
            return _rewards.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/Widgets/ItemCellWidget";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            if (_rewards != null)
            {
                var itemCellWidget = cell.GetComponent<ItemCellWidgetController>();
                itemCellWidget.Init(_rewards[index], -1, true);    
            }
        }
    }
}
