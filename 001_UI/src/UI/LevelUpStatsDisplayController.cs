/*
 * Builds a column of stat rows that each show an old and a new value, then animates the rows one
 * after another. SetStats gets both values from one StatInfo at the old and new level. SetEvoStats
 * takes the old value from the old character's stats and the new value from the new character's,
 * pairing them by index. Both methods clear the existing rows and the _statConfigs list, then
 * record each row's values and widget there. PlayStatsAnimation reads that list, so a Set call
 * must come before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using UnityEngine;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;

namespace UI
{
    public class LevelUpStatsDisplayController : MonoBehaviour
    {
        /// <summary>
        /// Pairs a row widget with its values so the animation can hide the change indicators on
        /// rows that did not change.
        /// </summary>
        public class StatConfig
        {
            public int OldStat;
            public int NewStat;
            public LevelUpStatWidgetController Controller;
        }

        public Transform StatsGroup;

        private List<StatConfig> _statConfigs = new List<StatConfig>();

        public void SetStats(List<StatInfo> stats, int level, int newLevel, Color row1, Color row2)
        {
            _statConfigs.Clear();
            // Destroy takes effect at the end of the frame, so the old rows are still children
            // while the new rows are added after them.
            foreach (Transform t in StatsGroup.transform)
            {
                Destroy(t.gameObject);
            }

            for (int i = 0; i < stats.Count; i++)
            {
                StatInfo info = stats[i];

                Color rowColor = Color.black;
                // Rows alternate colors: indices 0, 2, 4 get row1 and indices 1, 3, 5 get row2.
                if (i % 2 == 0)
                {
                    rowColor = row1;
                }
                else
                {
                    rowColor = row2;
                }

                GameObject statWidget = UIManager.LoadPrefab("UI/Widgets/StatWidgetDelta", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                statWidget.transform.SetParent(StatsGroup, false);

                LevelUpStatWidgetController controller = statWidget.GetComponent<LevelUpStatWidgetController>();
                int currentStats = info.Growth(level, -1);
                int newStats = info.Growth(newLevel, -1);
                controller.Set(info, currentStats, newStats, true, rowColor);

                // Entries from an earlier call are cleared above, so the animation list only
                // holds rows from this call.
                StatConfig statConfig = new StatConfig();
                statConfig.OldStat = currentStats;
                statConfig.NewStat = newStats;
                statConfig.Controller = controller;
                _statConfigs.Add(statConfig);
            }
        }

        public void SetEvoStats(Character oldChar, Character newChar, int level, int newLevel, Color row1, Color row2)
        {
            _statConfigs.Clear();
            foreach (Transform t in StatsGroup.transform)
            {
                Destroy(t.gameObject);
            }

            List<StatInfo> currStats = oldChar.GetStatData().GetStatInfoList();
            List<StatInfo> newStats = newChar.GetStatData().GetStatInfoList();

            // The loop runs over newStats and reads currStats at the same index. The old
            // character's list must therefore have at least as many entries.
            for (int i = 0; i < newStats.Count; i++)
            {
                StatInfo curr = currStats[i];
                StatInfo info = newStats[i];

                Color rowColor = Color.black;
                if (i % 2 == 0)
                {
                    rowColor = row1;
                }
                else
                {
                    rowColor = row2;
                }

                GameObject statWidget = UIManager.LoadPrefab("UI/Widgets/StatWidgetDelta", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                statWidget.transform.SetParent(StatsGroup, false);

                LevelUpStatWidgetController controller = statWidget.GetComponent<LevelUpStatWidgetController>();
                int currentStats = curr.Growth(level, -1);
                int nextStats = info.Growth(newLevel, -1);
                controller.Set(info, currentStats, nextStats, true, rowColor);

                StatConfig statConfig = new StatConfig();
                statConfig.OldStat = currentStats;
                statConfig.NewStat = nextStats;
                statConfig.Controller = controller;
                _statConfigs.Add(statConfig);
            }
        }

        public void PlayStatsAnimation(Action onComplete, bool playSound = true)
        {
            StartCoroutine(StatsAnimRoutine(onComplete, playSound));
        }

        /// <summary>
        /// Rows play strictly in sequence, because each one waits for its animator callback before
        /// the next one starts.
        /// </summary>
        IEnumerator StatsAnimRoutine(Action onComplete, bool playSound)
        {
            for (int i = 0; i < _statConfigs.Count; i++)
            {
                // The closure captures this copy, because a for loop's i is a single variable
                // shared by all iterations.
                int index = i;

                // When a stat did not change, its arrow, delta text and flash are hidden so only
                // the value animates.
                if (_statConfigs[index].OldStat == _statConfigs[index].NewStat)
                {
                    _statConfigs[index].Controller.transform.Find("IconArrow").gameObject.SetActive(false);
                    _statConfigs[index].Controller.transform.Find("TextNumbersDelta").gameObject.SetActive(false);
                    _statConfigs[index].Controller.transform.Find("Flash").gameObject.SetActive(false);
                }

                if (playSound)
                {
                    AudioManager.Instance.PlayFromAudioBank("ui_fx_stat_tick");
                }

                // The callback clears playing after Replay, and the loop below yields one frame at
                // a time until then.
                bool playing = true;
                _statConfigs[index].Controller.ResetValue();
                StartCoroutine(_statConfigs[index].Controller.Animator.TriggerWithCallback("Play", () =>
                {
                    _statConfigs[index].Controller.Replay(true);
                    playing = false;
                }));
                while (playing)
                {
                    yield return null;
                }
            }

            // When there are no rows, the coroutine never yields. The final sound and onComplete
            // then run inside the PlayStatsAnimation call itself.
            if (playSound)
            {
                AudioManager.Instance.PlayFromAudioBank("ui_fx_might_flash");
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
