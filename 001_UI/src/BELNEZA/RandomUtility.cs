using UnityEngine;

namespace BELNEZA
{
/// <summary>
/// Utility for an entire random library of blah. stuff and all that.
/// =)
/// </summary>
public static class RandomUtility
{
    #region CLIENT-SIDE BACK TO SERVER DETERMINISTIC FUNCTIONS
    // temporary measure to get numbers compatible with server-generated ones...
    public static int Seed = 0;
    public static System.Random _rand;

    /// <summary>
    /// Until SetSeed is called this falls back to Unity's shared generator, so results only repeat
    /// after seeding.
    /// </summary>
    public static float RandRange_Deterministic(float min, float max)
    {
        // seed already set so do deterministic stuff
        if (_rand == null)
            return Random.Range(min, max);

        // Scales one NextDouble draw into the range, e.g. min 2, max 6, draw 0.25 gives 2 + 4 *
        // 0.25 = 3.
        float ret = max - min;
        float curve = min + (ret * (float)_rand.NextDouble());

        return curve;
    }
    
    public static int RandRange_Deterministic(int min, int max)
    {
        // seed already set so do deterministic stuff
        if (_rand == null)
            return Random.Range(min, max);

        // System.Random.Next excludes max, so (1, 4) yields 1, 2 or 3.
        int ret = _rand.Next(min, max);

        return ret;
    }

    public static float Rand_Deterministic()
    {
        // seed already set so do deterministic stuff
        if (_rand == null)
            return UnityEngine.Random.value;

        float rand = (float)_rand.NextDouble();
        return rand;
    }

    /// <summary>
    /// Replaces the generator, so the same seed restarts the same sequence from its first value.
    /// </summary>
    public static void SetSeed(int seed)
    {
        Seed = seed;
        _rand = new System.Random(seed);
    }

    #endregion
}
}
