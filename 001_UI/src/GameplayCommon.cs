// Gameplay enums shared by the game data, the battle code and the designer tools. Game data
// reaches them by name (Newtonsoft, Enum.Parse), so member names must match the data exactly.
namespace GameplayCommon
{
    public enum AbilityTypes
    {
        NONE,
        ATTACK,
        HEAL,
        SHIELD,
        PRIMARY,
        COMBAT = ATTACK
    }

    public enum ActivationTypes
    {
        PLAYER,
        INNATE,
        HIDDEN,
        BATTLE,
        ON_USE
    }

    public enum AffinityTypes
    {
        NONE,
        STR,
        INT,
        DEX,
        ARM
    }

    public enum ClassTypes
    {
        NONE,
        OPHELIA,
        SCARECROW,
        TINMAN,
        LION,
        JACK,
        COMPANION,
        ENEMY,
        FTE
    }

    public enum CoreTypes
    {
        NONE,
        ACTOR,
        ABILITY,
        PROPERTY
    }

    public enum CoreStateKeys
    {
        PROPERTY
    }

    public enum ElementTypes
    {
        NONE,
        FIRE,
        ICE,
        LIGHTNING,
        EARTH,
        SHADOW
    }

    public enum FactionTypes
    {
        ENEMY,
        FRIENDLY,
        ALL,
        ENEMY_DEAD,
        FRIENDLY_DEAD,
        ALL_DEAD
    }

    public enum FocusTypes
    {
        SOURCE,
        TARGET,
        PARENT
    }

    public enum HazardTypes
    {
        PROPERTY,
        ADD_STAT,
        ADDMULT_STAT,
        ALL_DAMAGE,
        AFFINITY_DAMAGE,
        CLASS_DAMAGE,
        ELEMENT_DAMAGE,
        FAMILY_DAMAGE,
        CRITICAL_CHANCE,
        CRITICAL_DAMAGE,
        FILL_MANA,
        FILL_SPECIAL,
        INCOMING_DAMAGE,
        PROPERTY_DURATION
    }

    public enum IntensityTypes
    {
        NONE,
        LIGHT,
        HEAVY
    }

    public enum LocationTypes
    {
        ACTOR_EXACT,
        ACTOR_AVERAGE,
        STAGE_CENTER_GROUND,
        STAGE_CENTER_AIR
    }

    public enum ModTypes
    {
        ADD,
        ADDMULT,
        MULTIPLY,
        SET,
        BOOL
    }

    /// <summary>
    /// NULL is the callout's "use the data's own type"; NONE is a property with no type.
    /// </summary>
    public enum PropertyTypes
    {
        NONE,
        DAMAGE,
        HEAL,
        SHIELD,
        AILMENT,
        BUFF,
        DEBUFF,
        MODIFY,
        CLEANSE,
        REVIVE,
        INSTANT,
        NULL
    }

    /// <summary>
    /// Older name of the output's property type: a stat adjustment is a MODIFY property.
    /// </summary>
    public static class OutputPropertyType
    {
        public const PropertyTypes Adjust = PropertyTypes.MODIFY;
    }

    public enum RangeTypes
    {
        SHORT,
        MELEE,
        RANGED
    }

    public enum TargetOrder
    {
        BOTTOM,
        LEFT_TO_RIGHT,
        RIGHT_TO_LEFT
    }

    public enum TargetTypes
    {
        SINGLE,
        DOUBLE,
        TRIPLE,
        ADJACENT,
        ADJACENT_ALL,
        AOE,
        RANDOM,
        CLOSEST,
        SOURCE
    }

    /// <summary>
    /// The enums below are only listed by the designer tools or named by aliases; the code names
    /// none of their members.
    /// </summary>
    public enum OutputTypes
    {
    }

    public enum GfxType
    {
    }

    public enum DeactivationTypes
    {
    }

    public enum TransferTypes
    {
    }
}
