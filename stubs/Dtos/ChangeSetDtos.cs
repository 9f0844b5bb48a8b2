// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.changeset (the daemon's answers of the change set, check-in, discard, resume, deliver and workspace update calls).
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;

namespace com.ibm.team.filesystem.rest.client.changeset
{
    /// <summary>Result of creating a change set.</summary>
    public class CreateResultDTO
    {
        public string ChangeSetItemId { get; set; }
    }

    /// <summary>Result of a check-in (or of relocating changes): the change sets that took changes, or why it was cancelled.</summary>
    public class CheckInResultDTO
    {
        public bool Cancelled { get; set; }
        public string[] CommittedChangeSetIds { get; set; }
        public LineDelimiterErrorDTO[] LineDelimiterFailures { get; set; }
        public EncodingErrorDTO[] EncodingFailures { get; set; }
    }

    /// <summary>Result of discarding change sets: cancelled when pending changes were in the way.</summary>
    public class DiscardResultDTO
    {
        public bool Cancelled { get; set; }
    }

    /// <summary>Result of resuming change sets: cancelled when pending changes or active change sets were in the way.</summary>
    public class ResumeResultDTO
    {
        public bool Cancelled { get; set; }
        public string[] OverlappingChangeSetIds { get; set; }
    }

    /// <summary>Result of a deliver: cancelled when locks of another user on the target were in the way.</summary>
    public class DeliverResultDTO
    {
        public bool Cancelled { get; set; }
        public LockEntryDTO[] LocksWereHeld { get; set; }
    }

    /// <summary>Result of a workspace update (accept, replace): cancelled when pending changes were in the way.</summary>
    public class WorkspaceUpdateResultDTO
    {
        public bool Cancelled { get; set; }
    }
}
