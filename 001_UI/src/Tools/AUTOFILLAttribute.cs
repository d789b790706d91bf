using System;

namespace Tools
{
    /// <summary>
    /// Marks a serialized field that the editor fills with the child of the same name, so prefabs
    /// need no hand wiring. It does nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AUTOFILLAttribute : Attribute
    {
    }
}
