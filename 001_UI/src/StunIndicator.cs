/*
 * Marker subclass of IndicatorBase that declares no members of its own.
 */
using UnityEngine;

public class StunIndicator : IndicatorBase
{
}
