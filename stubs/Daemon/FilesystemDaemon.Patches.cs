// The stand-in filesystem daemon: patch handlers (the sandbox's pending patches, merging them into the loaded files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        public PendingPatchesDTO getPendingPatches(ParmsPendingPatches parms, IProgressMonitor monitor)
        {
            SandboxState state = State;
            return new PendingPatchesDTO() { Patches = state.Patches.Select(p => ToChangeSetSyncDTO(PatchServer(state, p), p, null)).ToArray() };
        }

        /// <summary>
        /// Merges pending patches into the sandbox's files of their component (line based, from the patch's before state): a patch
        /// whose changes all merge is written to disk as local changes and is no longer pending; the others stay pending, untouched.
        /// </summary>
        public MergePatchDTO postMergePatch(ParmsMergePatch parms, IProgressMonitor monitor)
        {
            SandboxState state = State;
            foreach (string id in parms.pendingPatchIds)
            {
                RepoChangeSet patch = state.Patches.FirstOrDefault(p => p.ItemId == id);
                if (patch == null)
                {
                    throw new TeamRepositoryException(String.Format("{0} is not a pending patch of {1}.", id, state.Root));
                }
                RepositoryStandIn server = PatchServer(state, patch);
                Dictionary<string, byte[]> writes = new Dictionary<string, byte[]>();
                foreach (RepoChange change in patch.Changes)
                {
                    SandboxItem item = state.Items.Values.FirstOrDefault(i => i.ItemId == change.VersionableItemId && i.Share.ComponentItemId == patch.ComponentId);
                    SandboxItem parent = change.After == null ? null : state.Items.Values.FirstOrDefault(i => i.ItemId == change.After.ParentId && i.Share.ComponentItemId == patch.ComponentId);
                    string path = change.Kind == RepoChangeKind.Add ? (parent == null ? null : parent.Path + "/" + change.After.Name) : (item == null ? null : item.Path);
                    byte[] onDisk = path != null && File.Exists(state.FullPath(path)) ? File.ReadAllBytes(state.FullPath(path)) : null;
                    byte[] before = change.Before == null || change.Before.IsFolder ? null : server.GetContent(change.Before.StateId) ?? new byte[0];
                    byte[] after = change.After == null || change.After.IsFolder ? null : server.GetContent(change.After.StateId) ?? new byte[0];
                    byte[] result = change.Kind != RepoChangeKind.Modify ? after : onDisk == null ? null : Merge(before, onDisk, after);
                    bool merges = path != null && change.Kind != RepoChangeKind.Move && !(change.After ?? change.Before).IsFolder
                        && (change.Kind == RepoChangeKind.Modify ? result != null : onDisk == null || onDisk.SequenceEqual(before ?? after));
                    if (!merges)
                    {
                        writes = null;
                        break;
                    }
                    writes[path] = result;
                }
                if (writes == null)
                {
                    continue;
                }
                foreach (var write in writes)
                {
                    if (write.Value == null)
                    {
                        File.Delete(state.FullPath(write.Key));
                    }
                    else
                    {
                        File.WriteAllBytes(state.FullPath(write.Key), write.Value);
                    }
                }
                state.Patches.Remove(patch);
                state.Refresh(writes.Keys.ToArray());
            }
            return new MergePatchDTO() { PendingPatchIds = state.Patches.Select(p => p.ItemId).ToArray() };
        }

        /// <summary>The repository of a patch: that of a workspace of the sandbox holding the patch's component.</summary>
        private static RepositoryStandIn PatchServer(SandboxState state, RepoChangeSet patch)
        {
            RepositoryStandIn server = state.Workspaces.Select(w => RepositoryStandIn.Find(w.RepositoryUrl)).FirstOrDefault(s => s != null && s.FindComponent(patch.ComponentId) != null);
            if (server == null)
            {
                throw new TeamRepositoryException(String.Format("No workspace of {0} has the component of the patch {1}.", state.Root, patch.ItemId));
            }
            return server;
        }
    }
}
