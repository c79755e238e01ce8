// Stand-in for NaughtyAttributes' [Button]: an inspector button in Unity's editor; here only the mark.
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null)
        {
        }
    }
}
