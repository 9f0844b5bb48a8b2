// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.conflict (the daemon's answers of the conflict resolution calls).

namespace com.ibm.team.filesystem.rest.client.conflict
{
    /// <summary>Result of resolving conflicts as merged.</summary>
    public class ResolveAsMergedResultDTO
    {
    }

    /// <summary>Result of auto-resolving (auto-merging) conflicts.</summary>
    public class ResolveAutoMergeResultDTO
    {
    }

    /// <summary>Evaluation of a resolve with proposed.</summary>
    public class ResolveWithProposedEvaluationDTO
    {
    }

    /// <summary>Result of resolving conflicts with the proposed contents.</summary>
    public class ResolveWithProposedResultDTO
    {
    }
}
