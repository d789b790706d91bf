/*
 * Groups one effect hit's data: hit id, main target, event index, secondary targets and secondary
 * id, which defaults to -1.
 */
using System.Collections.Generic;

using UnityEngine;

using BELNEZA.Keystone.UI;

using BELNEZA.FTE;

public class FXHitData
{
    public int HitID;
    public GameObject target;
    public int hitEventIndex;

    public List<GameObject> secondaryTargetList = new List<GameObject>();

    public int SecondaryID = -1;
}
