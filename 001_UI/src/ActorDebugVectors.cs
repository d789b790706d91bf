/*
 * Supplies screen-relative sizes for laying out debug buttons and labels. Each value is recomputed
 * from Screen.width or Screen.height on every read, so it follows resolution changes. Button
 * widths are fractions of the screen minus a scrollbar strip, each shrunk by a small gap.
 */
using UnityEngine;

// A visual vector used to place buttons and labels on screen.
// Utilizes responsive values for better screen real estate usage.

public static class ActorDebugVectors
{
    public static float YButton
    { get { return Screen.height * 0.1f - 4f; } }
    public static float YLabel
    { get { return Screen.height * 0.05f - 4f; } }

    public static float XScrollbar
    { get { return Screen.width * 0.1f - 4f; } }
    public static float XButton
    { get { return Screen.width - XScrollbar - 4f; } }
    /// <summary>
    /// Example: on a 1000 px wide screen XScrollbar is 96, so this is (1000 - 96) * 0.5 - 4 = 448.
    /// </summary>
    public static float XButtonHalf
    { get { return (Screen.width - XScrollbar) * 0.5f - 4f; } }
    public static float XButtonThird
    { get { return (Screen.width - XScrollbar) * 0.333f - 4f; } }
    public static float XButtonQuarter
    { get { return (Screen.width - XScrollbar) * 0.25f - 4f; } }
    public static float XButtonFifth
    { get { return (Screen.width - XScrollbar) * 0.2f - 6f; } }
    public static float XButtonNarrow
    { get { return (Screen.width - XScrollbar) * 0.15f - 4f; } }
    public static float XButtonNarrower
    { get { return (Screen.width - XScrollbar) * 0.1f - 4f; } }
}
