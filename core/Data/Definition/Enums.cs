namespace LorraVo.Data.Definition
{
    /// <summary>
    /// Overall result of a checklist.
    /// </summary>
    public enum ChecklistStatus
    {
        /// <summary>No status computed yet.</summary>
        Void,
        Passed,
        Failed,
        /// <summary>Incomplete: entries are missing.</summary>
        Undefined,
        Unknown
    }

    /// <summary>
    /// Where a moved or created item goes relative to its target.
    /// </summary>
    public enum MoveType
    {
        /// <summary>Before the target.</summary>
        Insert,
        /// <summary>After the target.</summary>
        Append,
        /// <summary>As the target's last child.</summary>
        Into
    }
}
