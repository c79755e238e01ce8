// Stand-in for UniRx's Unit: the "nothing" value of a notification that carries no data.
using System;

namespace UniRx
{
    [Serializable]
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }
}
