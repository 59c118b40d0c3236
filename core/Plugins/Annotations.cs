using System;

namespace LorraVo.Core
{
    /// <summary>
    /// Marks a collection whose items are never null (code-analysis annotation, no effect at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field)]
    public sealed class ItemNotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a value that may be null (code-analysis annotation, no effect at run time).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
