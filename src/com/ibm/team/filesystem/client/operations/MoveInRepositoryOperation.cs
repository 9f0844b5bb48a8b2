/*
 * Moves a shared top-level folder into another component through one FilesystemClient call. The
 * call carries the instructions held by three dilemma objects, which callers can read or replace
 * between construction and Run. The call's answer is kept in Result, and Run returns false when
 * that answer reports a cancel.
 */
using System;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.scm;

namespace com.ibm.team.filesystem.client.operations
{  
    public class MoveInRepositoryOperation : AbstractOperation
    {
        private ResourcePropertiesDTO sourceProperties;
        private Component targetComponent;
        public bool flagConfigurationsWithUnCheckedInChanges = false;

        public MoveFoldersInWorkspaceResultDTO Result
        {
            get;
            set;
        }

        public PendingChangesDilemma PendingChangesDilemma
        {
            get;
            set;
        }

        public OutOfSyncDilemma OutOfSyncDilemma
        {
            get;
            set;
        }


        public UpdateSandboxDilemma UpdateSandboxDilemma
        {
            get;
            set;
        }

        /// <summary>
        /// Creates default dilemma objects so Run has an Instruction to read even when the caller
        /// sets none.
        /// </summary>
        public MoveInRepositoryOperation(ResourcePropertiesDTO sourceProperties, Component targetComponent)
        {
            this.sourceProperties = sourceProperties;
            this.targetComponent = targetComponent;
            this.PendingChangesDilemma = new PendingChangesDilemma();
            this.OutOfSyncDilemma = new OutOfSyncDilemma();
            this.UpdateSandboxDilemma = new UpdateSandboxDilemma();
  
        }

        public override bool Run(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, String.Format(com.ibm.team.filesystem.client.resources.FilesystemClientResources.MOVING_TO_COMPONENT, targetComponent.Name), 10);
            try
            {
                FilesystemClient filesystemClient = FilesystemClient.DefaultInstance;
                // The folder to move is identified by its share's sandbox path together with its
                // resource properties.
                String sourcePath = sourceProperties.Share.SandboxPath;
                // The whole budget of 10 goes to this one call.
                Result = filesystemClient.MoveToplLevelFolderInRepository(sourcePath, sourceProperties, targetComponent, PendingChangesDilemma.Instruction, OutOfSyncDilemma.Instruction, UpdateSandboxDilemma.Instruction, new SubProgressMonitor(monitor, 10));
                return !Result.Cancelled;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
