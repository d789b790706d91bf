/// <summary>
/// Indicator type with no members of its own; all behaviour comes from IndicatorBase.
/// </summary>
public class BlockIndicator : IndicatorBase
{
}
