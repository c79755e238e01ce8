// Stand-in for Michsky's Modern UI Pack (Michsky.UI.ModernUIPack): the shop views only import the namespace and call nothing in it.
using UnityEngine;

namespace Michsky.UI.ModernUIPack
{
    public class ButtonManager : MonoBehaviour
    {
    }
}
