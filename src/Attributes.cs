using UnityEngine;
using System;

/// <summary>
/// Marks a string field holding a localization term (editor term picker).
/// </summary>
public class I2TermAttribute : PropertyAttribute
{
}

/// <summary>
/// Marks a string field holding a Resources path to an asset of the given type.
/// </summary>
public class ResourcePathAttribute : PropertyAttribute
{
    public Type assetType;

    public ResourcePathAttribute(Type assetType)
    {
        this.assetType = assetType;
    }
}
