using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Controller that is used for generic tabs to control the tab requests depending on where it was created in the client.
/// </summary>
namespace UI
{
    public class TabsController : MonoBehaviour
    {
        [Serializable]
        public class TabConfig
        {
            public string Id;
            public ButtonBaseController TabButton;
			public GameObject TabButtonObject;
            public GameObject TabView;
        }

        [SerializeField]
        GameObject _TabButtonsGroup;


        private ITabsControllerListener _tabsListener;

        private int _defaultTab;

        /// <summary>
        /// <para>The config object that rules what happens when this tab controller is used. </para>
        /// </summary>
        [SerializeField]
        private List<TabConfig> _Tabs = new List<TabConfig>();

        /// <summary>
        /// -1 means no tab selected yet, so the first selection has nothing to put into the
        /// background.
        /// </summary>
        private int _currentTabIndex = -1;

        void Start()
        {
            for (int i = 0; i < _Tabs.Count; i++)
            {
                // Copied so each listener keeps its own index and not the last value of the loop.
                int index = i;
                _Tabs[i].TabButton.Button.onClick.AddListener(() =>
                {
                    OnTabButtonClick(index);
                });
            }
			
            // Tab 0 is always selected first, so a default tab enters after tab 0 has gone into
            // the background.
            SelectTab(0);
            if (_defaultTab != 0)
            {
                SelectTab(_defaultTab);
            }
        }

        /// <summary>
        /// <para>Initializes the controller</para>
        /// </summary>
        /// <param name="tabsListener">The tabs listener</param>
        /// <param name="defaultTab">The tab to be selected at start</param>
        public void Init(ITabsControllerListener tabsListener, int defaultTab = 0)
        {
            // Must be called before Start for the listener and default tab to apply to the first
            // selection.
            _tabsListener = tabsListener;
            _defaultTab = defaultTab;
        }

        private void OnTabButtonClick(int index)
        {
            SelectTab(index);
        }

        /// <summary>
        /// <para>Switches to a tab at the index specified</para>
        /// </summary>
        /// <param name="index">index of the tab</param>
        public void SelectTab(int index)
        {
            // Selecting the tab that is already open does nothing and sends no listener calls.
            if (!IndexInRange(index) || index == _currentTabIndex)
            {
                return;
            }

            InternalSelectTab(index);
        }

        private void InternalSelectTab(int index)
        {
            // The old tab is turned off and reported before the new one is turned on and reported.
            if (_currentTabIndex != -1)
            {
                _Tabs[_currentTabIndex].TabButton.SetState(ButtonState.IDLE);
                _Tabs[_currentTabIndex].TabView.SetActive(false);
                OnTabEnterBackground(_currentTabIndex);
            }

            _Tabs[index].TabButton.SetState(ButtonState.GLOW);
            _Tabs[index].TabView.SetActive(true);
            _currentTabIndex = index;
            OnTabBecameActive(_currentTabIndex);
        }

        private void OnTabEnterBackground(int index)
        {
            if (_tabsListener != null)
            {
                _tabsListener.OnTabEnterBackground(index);
            }
        }

        private void OnTabBecameActive(int index)
        {
            if (_tabsListener != null)
            {
                _tabsListener.OnTabBecameActive(index);
            }
        }

        /// <summary>
        /// Hides the tab button for for this index. 
        /// <para>Use this for tabs that should be hidden because they are not rendered or not being used based on some check. </para>
        /// </summary>
        public void ToggleTab(int index, bool active)
        {
            if (!IndexInRange(index))
            {
                return;
            }

            // The open tab cannot be hidden; select another tab before hiding it.
            if (index == _currentTabIndex)
            {
                // Cannot hide the currently active tab
                // Select another tab first, then call this method.
                return;
            }

            if (_Tabs[index].TabButtonObject != null)
            {
				_Tabs[index].TabButtonObject.SetActive(active); 
			}
        }

        private bool IndexInRange(int index)
        {
            return index >= 0 && index < _Tabs.Count;
        }

        /// <summary>
        /// <para>Toggle all the tabs to be enabled or disabled.</para>
        /// </summary>
        /// <param name="enabled">Wether to enable or disable</param>
        public void ToggleTabsEnabled(bool enabled)
        {
            if (_TabButtonsGroup != null)
            {
                _TabButtonsGroup.SetActive(enabled);
            }
        }
    }
}
