// Stand-in for SQLite4Unity3d's table attributes: only [PrimaryKey, AutoIncrement] marks are used (OSMMesh's image/tile rows).
using System;

namespace SQLite4Unity3d
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AutoIncrementAttribute : Attribute
    {
    }
}
