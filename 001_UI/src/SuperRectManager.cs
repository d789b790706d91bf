using System.Collections.Generic;

/// <summary>
/// Hands out the global slot indices of SuperRectMask2D masks. Slots start at 1 and a freed slot is
/// reused by the next mask, so live masks never share an index.
/// </summary>
public class SuperRectManager
{
    private static SuperRectManager _instance;
    private readonly HashSet<int> _used = new HashSet<int>();

    public static SuperRectManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SuperRectManager();
            }
            return _instance;
        }
    }

    public int GetNewSuperRectIndex()
    {
        int index = 1;
        while (_used.Contains(index))
        {
            index++;
        }
        _used.Add(index);
        return index;
    }

    public void RemoveSuperRect(int index)
    {
        _used.Remove(index);
    }
}
