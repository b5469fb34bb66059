using System;

namespace Scopes
{
    /// <summary>
    /// Which identifiers of the temp-variables store NodeIdAssigner checks for clashes.
    /// </summary>
    [Flags]
    public enum AssignmentScope
    {
        None = 0,
        Variable = 1,
        Folder = 2
    }
}
