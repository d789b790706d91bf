/*
 * Counts how many times a hazard has fired against its TriggerCount limit; a limit of zero or less
 * means unlimited.
 */
using BELNEZA.Client.Gamedata;

public class HazardController
{
  private int Counter = 0;

  public HazardController(HazardData data)
  {
    HazardData = data;
  }

  public HazardData HazardData { get; private set; }

  public void Count()
  {
    Counter++;
  }

  public bool Enabled()
  {
    if (HazardData.TriggerCount <= 0)
      return true;
    return Counter <= HazardData.TriggerCount;
  }

  /// <summary>
  /// Example: TriggerCount 3 after one Count gives 3, matching Enabled staying true until Counter
  /// exceeds 3; -1 means no limit.
  /// </summary>
  public int GetRemaining()
  {
    if (HazardData.TriggerCount <= 0)
      return -1;
    return (HazardData.TriggerCount - Counter) + 1;
  }
}
