/*
 * Holds one shared string constant, the id of the default move layout.
 */
using UnityEngine;

public class FXGlobals
{
  public static readonly string MOVELAYOUTID = "default_layout";
}
