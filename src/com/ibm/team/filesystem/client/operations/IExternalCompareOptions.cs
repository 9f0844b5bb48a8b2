using System;

namespace com.ibm.team.filesystem.client.operations
{
    /// <summary>
    /// The user's choice of external compare and merge tools, as OpenCompareEditor reads it.
    /// </summary>
    public interface IExternalCompareOptions
    {
        /// <summary>Whether compares and merges are shown with the external tools.</summary>
        bool UseExternal { get; }

        /// <summary>Whether the three-way tool can merge.</summary>
        bool SupportsMerge { get; }

        /// <summary>
        /// Path of the two-way tool; OpenCompareEditor puts it in double quotes ahead of the
        /// arguments.
        /// </summary>
        String TwoWayExecutable { get; }

        /// <summary>Arguments of the two-way tool for a repository state and a local file.</summary>
        String TwoWayLocalArguments { get; }

        /// <summary>Arguments of the two-way tool for two repository states.</summary>
        String TwoWayRemoteArguments { get; }

        /// <summary>
        /// Path of the three-way tool, quoted the same way as the two-way tool.
        /// </summary>
        String ThreeWayExecutable { get; }

        /// <summary>
        /// Used only when both UseExternal and SupportsMerge are true.
        /// </summary>
        String ThreeWayArguments { get; }

        /// <summary>The compare editor's settings, handed to the daemon and kept as it returns them.</summary>
        String CompareProperties { get; set; }

        /// <summary>Stores the options.</summary>
        void Save();
    }
}
