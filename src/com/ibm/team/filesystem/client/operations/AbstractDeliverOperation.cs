/*
 * Base class for deliver operations. It gathers the dilemma handlers sent with a deliver, four
 * flags, and the delivery result. The constructor installs default handlers. Callers or subclasses
 * can replace any of them through the public setters before the operation runs.
 */
namespace com.ibm.team.filesystem.client.operations {
    using com.ibm.team.filesystem.client.dilemma;
    using com.ibm.team.filesystem.client.resources;
    using com.ibm.team.filesystem.client.rest.parameters;


    using com.ibm.team.filesystem.rest.client.changeset;

    using com.ibm.team.foundation.ui;
    using com.ibm.team.foundation.core;
    using com.ibm.team.foundation.core.operations;
    using System.Windows;
    using com.ibm.team.foundation.core.operationrunner;

    public abstract class AbstractDeliverOperation : AbstractOperation {

        public ParmsDeliverDilemmaHandler DeliverDilemmaHandler { get; set; }
        public PendingChangesDilemma PendingChangesDilemma { get; set; }
        public OutOfSyncDilemma OutOfSyncDilemma { get; set; }
        public ParmsDeliveryRequiresHistoryReorderingDilemmaHandler HistoryDilemmaHandler { get; set; }
        public UpdateSandboxDilemma UpdateSandboxDilemma { get; set; }

        /// <summary>
        /// Public fields that start false; nothing shown here sets them.
        /// </summary>
        public bool flagFlowToNonDefaultTarget;
        public bool flagComponentsToFlow;
        public bool flagConfigurationsWithUnCheckedInChanges;
        public bool flagHistoryReorderingRequired;

        public DeliverResultDTO Result { get; set; }

        protected AbstractDeliverOperation() {
            
            // Default dilemma handlers
            DeliverDilemmaHandler = DeliverDilemma.DefaultInstance;
            // A new PendingChangesDilemma cancels when pending changes are found unless its Handle
            // methods record another answer.
            PendingChangesDilemma = new PendingChangesDilemma();
            // The default out-of-sync handling cancels when there are pending changes and loads
            // when there are none.
            OutOfSyncDilemma = new OutOfSyncDilemma();
            UpdateSandboxDilemma = new UpdateSandboxDilemma();
            
            HistoryDilemmaHandler = new ParmsDeliveryRequiresHistoryReorderingDilemmaHandler();
            // By default, a delivery that needs history reordering is cancelled.
            HistoryDilemmaHandler.deliveryRequiresHistoryReordering = "cancel";

        }
    }
}
