// The stand-in filesystem daemon: check-in and undo handlers (recompute local changes, check in with the commit dilemma, undo local changes, undo checked-in changes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>Local changes to check in together: those of one workspace's component in one sandbox.</summary>
        private class CheckInBatch
        {
            public SandboxState State;
            public SandboxWorkspace Workspace;
            public string ComponentItemId;
            public string ChangeSetItemId;
            public string NewChangeSetComment;
            public List<LocalChange> Changes;
        }

        public void getRecomputeLocalChanges(ParmsRecomputeLocalChanges parms, IProgressMonitor monitor)
        {
            StateOf(parms.sandboxPath).Refresh(parms.paths);
        }

        public CheckInResultDTO postCheckInChanges(ParmsCheckInChanges parms, IProgressMonitor monitor)
        {
            List<CheckInBatch> batches = new List<CheckInBatch>();
            foreach (ParmsCheckInShareablesRequest request in parms.paths ?? new ParmsCheckInShareablesRequest[0])
            {
                SandboxState state = StateOf(request.sandboxPath);
                string[] paths = request.resourcesToCheckIn.Select(p => (Path.IsPathRooted(p) ? state.RelativePath(p) : p.Replace('\\', '/')).Trim('/')).ToArray();
                batches.AddRange(Batches(state, state.FindLocalChanges(state.Shares).Where(c => paths.Any(p => SandboxState.IsUnder(c.Path, p))),
                    request.changeSet == null ? null : request.changeSet.changeSetItemId, request.newChangeSetComment));
            }
            foreach (ParmsCheckInVersionablesRequest request in parms.versionables ?? new ParmsCheckInVersionablesRequest[0])
            {
                batches.AddRange(Batches(State, State.FindLocalChanges(SharesOf(State, request.workspace, request.componentItemId))
                    .Where(c => request.versionablesToCheckIn.Contains(c.ItemId)), request.changeSetItemId, request.newChangeSetComment));
            }
            foreach (ParmsCheckInComponentRequest request in parms.components ?? new ParmsCheckInComponentRequest[0])
            {
                batches.AddRange(Batches(State, State.FindLocalChanges(SharesOf(State, request.workspace, request.componentItemId)), request.changeSetItemId, request.newChangeSetComment));
            }
            LineDelimiterErrorDTO[] failures = LineDelimiterFailures(batches, parms.commitDilemmaHandler);
            EncodingErrorDTO[] encodingFailures = EncodingFailures(batches, parms.commitDilemmaHandler);
            if (failures.Length > 0 || encodingFailures.Length > 0)
            {
                return new CheckInResultDTO() { Cancelled = true, LineDelimiterFailures = failures, EncodingFailures = encodingFailures, CommittedChangeSetIds = new string[0] };
            }
            List<string> committed = new List<string>();
            foreach (CheckInBatch batch in batches)
            {
                RepositoryStandIn server = Server(batch.Workspace.RepositoryUrl);
                lock (server)
                {
                    RepoWorkspace workspace = Workspace(server, batch.Workspace.WorkspaceItemId);
                    RepoWorkspaceComponent entry = Entry(workspace, batch.ComponentItemId);
                    RepoChangeSet changeSet;
                    if (batch.ChangeSetItemId != null)
                    {
                        changeSet = InHistory(server, workspace, batch.ChangeSetItemId, true, out entry);
                    }
                    else if ((changeSet = server.FindChangeSet(entry.CurrentChangeSetId)) == null || changeSet.Complete || !entry.History.Contains(changeSet.ItemId))
                    {
                        changeSet = server.CreateChangeSet(workspace, batch.ComponentItemId, AuthorId(server), batch.NewChangeSetComment, true);
                    }
                    batch.State.CheckIn(server, entry, changeSet, batch.Changes);
                    committed.Add(changeSet.ItemId);
                }
            }
            return new CheckInResultDTO() { CommittedChangeSetIds = committed.Distinct().ToArray(), LineDelimiterFailures = failures, EncodingFailures = encodingFailures };
        }

        /// <summary>Puts the loaded state back on disk for the local changes under the paths (all of the sandbox when none are named).</summary>
        public UndoLocalChangesResultDTO postUndoLocalChanges(ParmsUndoLocalChanges parms, IProgressMonitor monitor)
        {
            SandboxState state = StateOf(parms.sandboxPath);
            string[] paths = parms.paths == null ? null : parms.paths.Select(p => (Path.IsPathRooted(p) ? state.RelativePath(p) : p.Replace('\\', '/')).Trim('/')).ToArray();
            List<LocalChange> changes = state.FindLocalChanges(state.Shares).Where(c => paths == null || paths.Any(p => SandboxState.IsUnder(c.Path, p))).ToList();
            foreach (LocalChange change in changes.OrderByDescending(c => c.Path, StringComparer.Ordinal).Where(c => c.Kind == LocalChangeKind.Add))
            {
                state.Forget(change.Path);
                state.AddedItemIds.Remove(change.Path);
            }
            foreach (LocalChange change in changes.OrderBy(c => c.Path, StringComparer.Ordinal).Where(c => c.Kind != LocalChangeKind.Add))
            {
                string full = state.FullPath(change.Path);
                if (change.Item.IsFolder)
                {
                    Directory.CreateDirectory(full);
                }
                else
                {
                    File.WriteAllBytes(full, Server(change.Share.Workspace.RepositoryUrl).GetContent(change.Item.StateId) ?? new byte[0]);
                }
            }
            state.LocalChanges.RemoveAll(c => changes.Any(u => u.Path == c.Path));
            return new UndoLocalChangesResultDTO();
        }

        /// <summary>Takes changes out of an active change set: the workspace and its sandboxes go back to the states before them.</summary>
        public UndoCheckedInChangesResultDTO postUndoCheckedInChanges(ParmsUndoCheckedInChanges parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                RepoWorkspaceComponent entry;
                RepoChangeSet changeSet = InHistory(server, workspace, parms.changeSetItemId, true, out entry);
                RepoChangeSet undone = new RepoChangeSet() { ItemId = changeSet.ItemId, ComponentId = changeSet.ComponentId };
                foreach (string itemId in parms.versionableItemIds)
                {
                    RepoChange change = changeSet.FindChange(itemId);
                    if (change == null)
                    {
                        throw new TeamRepositoryException(String.Format("The change set {0} does not change {1}.", changeSet.ItemId, itemId));
                    }
                    undone.Changes.Add(change);
                }
                var pair = new[] { new KeyValuePair<RepoWorkspaceComponent, RepoChangeSet>(entry, undone) };
                List<string> kept = new List<string>();
                if (!MayUpdate(server, workspace, pair, parms.pendingChangesDilemmaHandler, kept))
                {
                    return new UndoCheckedInChangesResultDTO();
                }
                entry.Revert(undone);
                undone.Changes.ForEach(c => changeSet.Changes.Remove(c));
                UpdateSandboxes(server, workspace, entry, undone.Changes.Select(c => c.VersionableItemId).Except(kept));
                return new UndoCheckedInChangesResultDTO();
            }
        }

        private static IEnumerable<SandboxShare> SharesOf(SandboxState state, ParmsWorkspace workspace, string componentItemId)
        {
            return state.Shares.Where(s => s.Workspace.WorkspaceItemId == workspace.workspaceItemId && s.ComponentItemId == componentItemId).ToList();
        }

        private static IEnumerable<CheckInBatch> Batches(SandboxState state, IEnumerable<LocalChange> changes, string changeSetItemId, string newChangeSetComment)
        {
            return changes.GroupBy(c => new { c.Share.Workspace, c.Share.ComponentItemId }).Select(g => new CheckInBatch() {
                State = state, Workspace = g.Key.Workspace, ComponentItemId = g.Key.ComponentItemId, ChangeSetItemId = changeSetItemId,
                NewChangeSetComment = newChangeSetComment, Changes = g.ToList()
            });
        }

        /// <summary>
        /// The files to check in whose line delimiters are mixed and that no instruction lets through: an instruction for the
        /// file forces consistent delimiters or leaves them; otherwise the general instruction continues or cancels.
        /// </summary>
        private static LineDelimiterErrorDTO[] LineDelimiterFailures(List<CheckInBatch> batches, ParmsCommitDilemmaHandler handler)
        {
            ParmsLineDelimiterDilemmaHandler lineDelimiters = handler == null ? null : handler.lineDelimiterDilemmaHandler;
            List<LineDelimiterErrorDTO> failures = new List<LineDelimiterErrorDTO>();
            foreach (CheckInBatch batch in batches)
            {
                foreach (LocalChange change in batch.Changes.Where(c => c.Kind != LocalChangeKind.Delete && !c.IsFolder && (c.Item == null || c.Item.LineDelimiter != "none")))
                {
                    string full = batch.State.FullPath(change.Path);
                    string text = Encoding.UTF8.GetString(File.ReadAllBytes(full));
                    int crlf = text.Split(new[] { "\r\n" }, StringSplitOptions.None).Length - 1;
                    if (new[] { crlf, text.Count(c => c == '\n') - crlf, text.Count(c => c == '\r') - crlf }.Count(n => n > 0) < 2)
                    {
                        continue;
                    }
                    ParmsLineDelimiterErrorInstructions instruction = lineDelimiters == null || lineDelimiters.lineDelimiterErrorInstructions == null ? null
                        : lineDelimiters.lineDelimiterErrorInstructions.FirstOrDefault(i => SameSandbox(i.sandboxPath, batch.State.Root) && i.filePath.Replace('\\', '/').Trim('/') == change.Path);
                    if (instruction != null && instruction.forceConsistentDelimiters)
                    {
                        File.WriteAllText(full, text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", Environment.NewLine));
                    }
                    else if (instruction == null && (lineDelimiters == null || !"continue".Equals(lineDelimiters.generalLineDelimiterErrorInstruction)))
                    {
                        failures.Add(new LineDelimiterErrorDTO() { Share = ToShareDTO(batch.State, change.Share), FileName = ToPathDTO(change.Path) });
                    }
                }
            }
            return failures.ToArray();
        }

        /// <summary>
        /// The files to check in whose bytes are not valid in their encoding and that no instruction lets through: an instruction for
        /// the file ignores the encoding; otherwise the general instruction continues or cancels.
        /// </summary>
        private static EncodingErrorDTO[] EncodingFailures(List<CheckInBatch> batches, ParmsCommitDilemmaHandler handler)
        {
            ParmsEncodingDilemmaHandler encoding = handler == null ? null : handler.encodingDilemmaHandler;
            List<EncodingErrorDTO> failures = new List<EncodingErrorDTO>();
            foreach (CheckInBatch batch in batches)
            {
                foreach (LocalChange change in batch.Changes.Where(c => c.Kind != LocalChangeKind.Delete && !c.IsFolder && !InEncoding(batch.State.FullPath(c.Path), c.Item == null ? null : c.Item.MimeType)))
                {
                    ParmsEncodingErrorInstructions instruction = encoding == null || encoding.encodingErrorInstructions == null ? null
                        : encoding.encodingErrorInstructions.FirstOrDefault(i => SameSandbox(i.sandboxPath, batch.State.Root) && i.filePath.Replace('\\', '/').Trim('/') == change.Path);
                    if ((instruction == null || !instruction.ignoreEncoding) && (encoding == null || !"continue".Equals(encoding.generalEncodingErrorInstruction)))
                    {
                        failures.Add(new EncodingErrorDTO() { Shareable = new ShareableDTO() { SandboxPath = batch.State.Root, RelativePath = ToPathDTO(change.Path) }, DirectionProvided = instruction != null });
                    }
                }
            }
            return failures.ToArray();
        }

        /// <summary>Whether a file's bytes are valid in its encoding (the content type's charset, else UTF-8); those of a binary content type (not text/*) are.</summary>
        private static bool InEncoding(string full, string mimeType)
        {
            Match charset = Regex.Match(mimeType ?? String.Empty, @"charset=([\w.:-]+)", RegexOptions.IgnoreCase);
            try
            {
                if (mimeType == null || mimeType.StartsWith("text/"))
                {
                    Encoding.GetEncoding(charset.Success ? charset.Groups[1].Value : "utf-8", EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetString(File.ReadAllBytes(full));
                }
                return true;
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
        }
    }
}
