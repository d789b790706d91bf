/*
 * A miss indicator that uses IndicatorBase's Init unchanged and adds no members.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissIndicator : IndicatorBase
{
}
