// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (dilemma handler instructions sent with daemon REST requests).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    public class ParmsBackupDilemmaHandler
    {
        public bool backupEnabled;
    }

    public class ParmsDeletedContentDilemmaHandler
    {
        public string deletedContentDirection;
    }

    public class ParmsSandboxUpdateDilemmaHandler
    {
        public ParmsBackupDilemmaHandler backupDilemmaHandler;
        public ParmsDeletedContentDilemmaHandler deletedContentDilemmaHandler;
    }

    public class ParmsCreateBaselineDilemmaHandler
    {
        public string conflictedConfigurationsDirection;
    }

    public class ParmsOutOfSyncInstructions
    {
        public string outOfSyncNoPendingChanges;
        public string outOfSyncWithPendingChanges;
        public bool deleteRemovedShares;
    }

    public class ParmsEncodingErrorInstructions
    {
        public string sandboxPath;
        public string filePath;
        public bool ignoreEncoding;
    }

    public class ParmsEncodingDilemmaHandler
    {
        public string generalEncodingErrorInstruction;
        public ParmsEncodingErrorInstructions[] encodingErrorInstructions;
        public bool performDefaultHandling;
    }

    public class ParmsLineDelimiterErrorInstructions
    {
        public string sandboxPath;
        public string filePath;
        public bool forceConsistentDelimiters;
    }

    public class ParmsLineDelimiterDilemmaHandler
    {
        public string generalLineDelimiterErrorInstruction;
        public ParmsLineDelimiterErrorInstructions[] lineDelimiterErrorInstructions;
    }

    public class ParmsCommitDilemmaHandler
    {
        public ParmsLineDelimiterDilemmaHandler lineDelimiterDilemmaHandler;
        public ParmsEncodingDilemmaHandler encodingDilemmaHandler;
        public string predecessorContentDeletedInstruction;
    }

    public class ParmsPendingChangesDilemmaHandler
    {
        public string pendingChangesInstruction;
        public ParmsCommitDilemmaHandler commitDilemmaHandler;
    }

    public class ParmsDeliverDilemmaHandler
    {
        public string flowComponents;
        public string flowToNonDefault;
    }

    public class ParmsDeliveryRequiresHistoryReorderingDilemmaHandler
    {
        public string deliveryRequiresHistoryReordering;
    }

    public class ParmsWorkspaceUpdateDilemmaHandler
    {
        public string staleDataDirection;
        public string disconnectedComponentsDirection;
        public string componentFlowDirection;
        public string componentReplacementCandidatesDirection;
        public string activeChangeSetsDirection;
        public string activeChangeSetsOverlapDirection;
        public string gapDirection;
    }

    public class ParmsMissingStorageMergerDilemmaHandler
    {
        public string generalStorageMergerInstruction;
    }

    public class ParmsUpdateDilemmaHandler
    {
        public string inaccessibleForUpdateInstruction;
        public string siblingSharesToAddInstruction;
    }

    public class ParmsInvalidMimeTypeDilemmaHandler
    {
        public string generalInstruction;
    }
}
