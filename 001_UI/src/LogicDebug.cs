/*
 * Static print helpers: the formatting overload runs string.Format and passes the result on to the
 * plain overload, whose body is empty.
 */
using UnityEngine;

public class LogicDebug : MonoBehaviour
{
    public static string DebugOutput; 
    public static int Line = 0;

    public static void Print(string output, params object[] args)
    {
        string parsed = string.Format(output, args);
        Print(parsed);
    }

    public static void Print(string output)
    {
    }
}
