// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.conflict (the daemon's answers of the conflict resolution calls).
using com.ibm.team.filesystem.rest.client.sync;

namespace com.ibm.team.filesystem.rest.client.conflict
{
    /// <summary>Result of resolving conflicts as merged.</summary>
    public class ResolveAsMergedResultDTO
    {
        public bool Cancelled { get; set; }
    }

    /// <summary>Result of auto-resolving (auto-merging) conflicts.</summary>
    public class ResolveAutoMergeResultDTO
    {
        public bool Cancelled { get; set; }
        /// <summary>How many of the conflicts merged cleanly and were resolved.</summary>
        public int NumberConflictsResolved { get; set; }
    }

    /// <summary>Evaluation of a resolve with proposed.</summary>
    public class ResolveWithProposedEvaluationDTO
    {
        /// <summary>The conflicts that resolving with the proposed states would resolve.</summary>
        public ConflictSyncDTO[] Conflicts { get; set; }
    }

    /// <summary>Result of resolving conflicts with the proposed contents.</summary>
    public class ResolveWithProposedResultDTO
    {
        public bool Cancelled { get; set; }
    }
}
