/*
 * Defines what UI code needs from a card, whether ability or companion: identity and localized
 * text, stats and affinity, level progress and duplicate counts, art asset paths, upgrade costs,
 * and actions that level it up or clear its new flag. The level-up methods report their outcome
 * through a callback that receives a ResponseError rather than through a return value.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using System;

namespace UI {
    public interface ICard {

        string Id();
        string LocalizedName();
        string LocalizedDescription();
        string Class();
        int Level();
        int Rarity();
        int ManaCost();
        int Power();
        string TargetType();
        GameplayCommon.AffinityTypes AffinityType();
        int GetPowerForNextLevel();
        int GetPowerForPreviousLevel();

        int GetRequiredDuplicatesForRarity(int targetLevel);
        int Accumulated();
        int MaxLevel();
        bool IsUnlocked();
        bool IsNew();
        bool IsHidden();

        ICardType GetCardType();
        string IconPath();
        string CardFramePath();
        string CardRingPath();
        string ButtonFramePath();
        string PowerIconPath();
        int PowerInlineIconPath();

        void RemoveNewNotification();

        int UpgradeEssenceCost(int targetLevel);
        int UpgradeXpReceived(int targetLevel);

        List<PropertyData> GetRelativePropertyData();
        AbilityData GetRelativeAbilitydata();
        void LevelUp(Action<BELNEZA.Client.ResponseError> callback);
        void LevelUpAll(Action<BELNEZA.Client.ResponseError> callback);

        void UpdateInfo();
    }

    /// <summary>
    /// Card kinds returned by GetCardType.
    /// </summary>
    public enum ICardType {
        ABILITY, COMPANION
    }
}
