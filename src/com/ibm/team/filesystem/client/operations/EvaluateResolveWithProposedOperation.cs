/*
 * Builds a resolve-with-proposed request for a list of conflict artifacts, asks the filesystem
 * client to evaluate it and stores the evaluation in Result. Run also leaves the request itself,
 * plus the cfa, repository URL and workspace id it used, in public fields, so a caller can read
 * them after Run. The cfa and workspace come from the first artifact only, and each artifact adds
 * one conflict entry. Run returns true whenever the service call returns.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.conflict;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations
{

    public class EvaluateResolveWithProposedOperation : AbstractOperation
    {
        /// <summary>
        /// Run reads index 0, so the list needs at least one entry.
        /// </summary>
        private readonly List<ConflictArtifact> conflictArtifactList;
        public ResolveWithProposedEvaluationDTO Result { get; set; }
        /// <summary>
        /// Null until Run builds the request; it then holds the conflicts, the workspace and a
        /// sandbox update instruction.
        /// </summary>
        public ParmsResolveWithProposed Conflicts;
        public String Cfa;
        public String RepositoryUrl;
        public String WorkspaceId;

        public EvaluateResolveWithProposedOperation(List<ConflictArtifact> conflictArtifactList)
        {
            this.conflictArtifactList = conflictArtifactList;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.ResolveWithProposedOperation_progress, 10);

                var firstConflictArtifact = conflictArtifactList[0];
                this.Cfa = firstConflictArtifact.componentArtifact.workspaceArtifact.cfa;
                this.WorkspaceId = firstConflictArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                this.RepositoryUrl = firstConflictArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                // One entry per artifact, filled in list order through resolveIndex.
                var conflictsToResolveArray = new ParmsConflictsToResolveWithProposed[conflictArtifactList.Count];
                var resolveIndex = 0;
                foreach (var conflictArtifact in conflictArtifactList)
                {
                    var conflictToResolve = new ParmsConflictsToResolveWithProposed();
                    conflictToResolve.componentItemId = conflictArtifact.componentArtifact.component.ComponentItemId;
                    conflictToResolve.versionableItemId = conflictArtifact.conflict.VersionableItemId;
                    conflictToResolve.kind = conflictArtifact.conflict.Kind;
                    conflictToResolve.conflictType = conflictArtifact.conflict.ConflictType;
                    conflictsToResolveArray[resolveIndex++] = conflictToResolve;
                }
                this.Conflicts = new ParmsResolveWithProposed();
                this.Conflicts.workspace = new ParmsWorkspace();
                this.Conflicts.workspace.repositoryUrl = firstConflictArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                this.Conflicts.workspace.workspaceItemId = firstConflictArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                this.Conflicts.conflictsToResolve = conflictsToResolveArray;
                // A new default sandbox update instruction is created on each Run; there is no
                // property a caller could set to replace it.
                this.Conflicts.sandboxUpdateDilemmaHandler = new UpdateSandboxDilemma().Instruction;

                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);
                this.Result = FilesystemClient.DefaultInstance.EvaluateResolveWithProposed(Cfa, Conflicts, new SubProgressMonitor(monitor, 8));
                return true;
            }
            finally
            {
                // Closes the monitor even when building the request or the service call throws.
                monitor.Done();
            }
        }
    }
}
