/*
 * Feeds a list of companions to a ScrollView as card cells through IScrollViewDelegate. It counts
 * how many cells have been set, so that scrolling can be turned off when the whole list fits on
 * one page.
 */
using System.Collections.Generic;

using BELNEZA.Keystone.UI;

using UnityEngine;
using UnityEngine.UI;

using BELNEZA.Client.Model;
using BELNEZA.Client;

namespace UI
{
    public class UnlocksScrollviewController : MonoBehaviour, IScrollViewDelegate
    {
        [SerializeField]
        private ScrollView _ScrollView;
		private int _cellsSet = 0;

        private ScrollRect _scrollRect;

        private List<Companion> _companions = new List<Companion>();

        void Awake()
        {
            _ScrollView.Delegate = this;
            // Cached so SetScrollViews can toggle the ScrollRect, which may be absent.
            _scrollRect = _ScrollView.GetComponent<ScrollRect>();
        }

        public void Init(List<Companion> companions)
        {
            // The counter is reset so the comparison in SetCell starts fresh for the new list.
            _cellsSet = 0;

            // The list is kept by reference, not copied.
            _companions = companions;

			SetScrollViews(true);

            // Marks the view for a rebuild so it queries CellCount and SetCell again.
            _ScrollView.SetDirty();
        }

        private void SetScrollViews(bool on)
		{
			// Assigns only when the state differs, so repeated calls leave components untouched.
			if (_scrollRect != null && _scrollRect.enabled != on)
				_scrollRect.enabled = on;
			if (_ScrollView.enabled != on)
				_ScrollView.enabled = on;
		}

        int IScrollViewDelegate.CellCount()
        {
            return _companions.Count;
        }

        string IScrollViewDelegate.GetCellPath(int index)
        {
            // Every index uses the same prefab.
            return "UI/7.0_Abilities/CardCellWidget";
        }

        void IScrollViewDelegate.SetCell(int index, ScrollViewCell cell)
        {
            CardCellWidget widget = cell.GetComponent<CardCellWidget>();
            if (widget != null)
            {
                widget.Init(_companions[index], true, -1);
            }
			// If cells are set more times than there are companions, the count passes the total
			// and the equality below no longer holds, so scrolling stays enabled.
			_cellsSet++;
			// Scrolling is disabled once the number of cells set reaches the companion count while
			// the whole list fits in one page, and re-enabled otherwise.
			if(_cellsSet == _companions.Count && _ScrollView.PageCount <= 1)
			{
				SetScrollViews(false);
			} else {
				SetScrollViews(true);
			}
        }
    }
}
