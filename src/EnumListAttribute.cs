using System;
using UnityEngine;

/// <summary>
/// Marks an array indexed by an enum's values, so the inspector labels each entry with its name.
/// </summary>
public class EnumListAttribute : PropertyAttribute
{
    public readonly string[] names;

    public EnumListAttribute(Type enumType)
    {
        names = Enum.GetNames(enumType);
    }
}
