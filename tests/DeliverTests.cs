/*
 * Tests the sync operations that move change sets, baselines and file content between the sandbox,
 * the user's workspace and its stream. They cover deliver, accept, update by replace, baseline
 * creation, conflict resolution and patch merging. Each test creates its own fixture in a using
 * block and loads the workspace into the sandbox. Helpers then build the state: CheckIn writes a
 * sandbox file and checks it in as an outgoing change set, Incoming puts bob's change set on the
 * stream, and Workspace and Component rebuild artifacts from a fresh sync view. Results are read
 * back from the server's histories, stored content and files on disk. CompareTests reuses
 * Conflicts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.operations;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.repository.service;
using com.ibm.team.scm.common.events;
using com.ibm.team.scm.common.wrappers;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class DeliverTests
    {
        /// <summary>
        /// One static client for all tests; each test's state is told apart only by the fixture's
        /// sandbox path.
        /// </summary>
        private static readonly Client client = Client.DefaultInstance;
        private static readonly List<BaselineArtifact> noBaselines = new List<BaselineArtifact>();
        private static readonly List<ChangeSetArtifact> noChangeSets = new List<ChangeSetArtifact>();

        /// <summary>
        /// Reads the sync view anew on every call, and Single requires exactly one workspace in the
        /// sandbox. An artifact reflects only the state at the time it was built, which is why
        /// tests call Component(s) again after each operation.
        /// </summary>
        private static WorkspaceArtifact Workspace(StandIn s)
        {
            return new WorkspaceArtifact(s.Sandbox, client.GetSyncView(s.Sandbox, s.Monitor).Workspaces.Single());
        }

        private static ComponentArtifact Component(StandIn s)
        {
            WorkspaceArtifact workspace = Workspace(s);
            // Single requires the loaded workspace to hold exactly one component.
            return new ComponentArtifact(workspace, workspace.contextWorkspace.Components.Single());
        }

        private static ParmsWorkspace Parms(StandIn s, RepoWorkspace workspace)
        {
            // Names a workspace or stream by repository URL and item id, as the accept and replace
            // parameter types expect.
            return new ParmsWorkspace() { repositoryUrl = s.Url, workspaceItemId = workspace.ItemId };
        }

        /// <summary>Checks a new content of a loaded file in (a new outgoing change set).</summary>
        private static string CheckIn(StandIn s, string path, string content)
        {
            File.WriteAllText(s.InSandbox(path), content);
            // The check-in must commit exactly one change set; its id is returned for deliveries
            // and history checks.
            return client.CheckInChanges(s.Sandbox, s.InSandbox(path), s.Monitor).CommittedChangeSetIds.Single();
        }

        /// <summary>A change set of another user reaching the stream: a new content of a file there.</summary>
        private static RepoChangeSet Incoming(StandIn s, string path, string content)
        {
            RepoWorkspaceComponent stream = s.Stream.FindComponent(s.Component.ItemId);
            // Bob's change set is created on the stream's component, gets the new content of the
            // file found by path, and is marked complete only after its content is checked in.
            RepoChangeSet changeSet = s.Server.CreateChangeSet(s.Stream, s.Component.ItemId, s.Server.CreateContributor("bob", "Bob").ItemId, "Incoming", false);
            RepoVersionable file = stream.FindByPath(path);
            s.Server.CheckIn(stream, changeSet, file.ItemId, file, Encoding.UTF8.GetBytes(content));
            changeSet.Complete = true;
            return changeSet;
        }

        private static string InStream(StandIn s, string path)
        {
            // Looks up the stream's current state of the path and decodes its stored bytes as
            // UTF-8.
            return Encoding.UTF8.GetString(s.Server.GetContent(s.Stream.FindComponent(s.Component.ItemId).FindByPath(path).StateId));
        }

        /// <summary>Accepts the stream's change set with a conflicting change of the same file in the workspace; the conflicts then in the sync view.</summary>
        internal static List<ConflictArtifact> Conflicts(StandIn s, string path, string mine, string theirs)
        {
            // "mine" is checked in to the workspace first, then "theirs" is put on the stream for
            // the same path, so accepting the stream's change set runs into the outgoing one.
            CheckIn(s, path, mine);
            ComponentArtifact component = Component(s);
            client.AcceptFiles(s.Sandbox, new[] { new IncomingFileSyncInformation() {
                sourceRepositoryURI = s.Url, sourceWorkspaceId = s.Workspace.ItemId, targetRepositoryURI = s.Url, targetWorkspaceId = s.Stream.ItemId,
                sourceChangesetId = Incoming(s, path, theirs).ItemId
            } }, null, s.Monitor);
            // The component is rebuilt after the accept because the earlier artifact holds the
            // sync view from before it. Every conflict of every unresolved file is then wrapped
            // against the fresh component.
            component = Component(s);
            return component.component.Unresolved.SelectMany(f => f.Conflicts).Select(c => new ConflictArtifact(component, c)).ToList();
        }

        /// <summary>Runs an operation that succeeds and waits until it has refreshed the workspace or stream.</summary>
        private static void RunAndAwaitRefresh(RepoWorkspace workspace, AbstractOperation operation)
        {
            // The handler is subscribed to both refresh events before Run, so an event raised
            // during the run is not missed. It reacts only to the given item id. Wait fails the
            // test if no refresh comes within 5000 ms, and the finally block unsubscribes so
            // handlers do not pile up on the static mediator.
            ManualResetEventSlim refreshed = new ManualResetEventSlim();
            EventHandler<WorkspaceEventArgs> onRefresh = (sender, e) => { if (e.WorkspaceItemId == workspace.ItemId) refreshed.Set(); };
            ScmEventMediator.DefaultInstance.WorkspaceRefreshed += onRefresh;
            ScmEventMediator.DefaultInstance.StreamRefreshed += onRefresh;
            try
            {
                Assert.True(operation.Run(new NullProgressMonitor()));
                Assert.True(refreshed.Wait(5000));
            }
            finally
            {
                ScmEventMediator.DefaultInstance.WorkspaceRefreshed -= onRefresh;
                ScmEventMediator.DefaultInstance.StreamRefreshed -= onRefresh;
            }
        }

        [Fact]
        public void ChangeSetsAndBaselinesAreDeliveredToTheStreamWhichIsRefreshed()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                string first = CheckIn(s, "Project/readme.txt", "first\n");
                // Delivers the single outgoing change set by id; the call must not be cancelled,
                // and the stream's readme then reads "first".
                Assert.False(client.DeliverFiles(s.Sandbox, new[] { new OutgoingFileSyncInformation() {
                    sourceRepositoryURI = s.Url, sourceWorkspaceId = s.Workspace.ItemId, targetRepositoryURI = s.Url, targetWorkspaceId = s.Stream.ItemId, changesetId = first
                } }, s.Monitor).Cancelled);
                Assert.Equal("first\n", InStream(s, "Project/readme.txt"));

                string second = CheckIn(s, "Project/src/main.c", "int main() { return 2; }\n");
                // The second change set is left undelivered, and the baseline is created in the
                // workspace after it. Delivering only that baseline brings both change sets to the
                // stream in order, moves the stream's baseline, and leaves nothing outgoing.
                RepoBaseline baseline = s.Server.CreateBaseline(s.Workspace, s.Component.ItemId, "Release");
                RunAndAwaitRefresh(s.Stream, new DeliverOperation(new List<WorkspaceArtifact>(), new List<ComponentArtifact>(),
                    new List<BaselineArtifact>() { new BaselineArtifact(Component(s), new BaselineSyncDTO() { BaselineItemId = baseline.ItemId }, ArtifactStatus.Outgoing) }, noChangeSets));
                RepoWorkspaceComponent stream = s.Stream.FindComponent(s.Component.ItemId);
                Assert.Equal(new[] { first, second }, stream.History);
                Assert.Equal(baseline.ItemId, stream.BaselineId);
                Assert.Equal("int main() { return 2; }\n", InStream(s, "Project/src/main.c"));
                Assert.Empty(Component(s).component.OutgoingChangeSetsAfterBasis);
            }
        }

        [Fact]
        public void ADeliverIsCancelledWhenAnotherUserHoldsALockOnWhatItChanges()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                RepoWorkspaceComponent stream = s.Stream.FindComponent(s.Component.ItemId);
                // Bob holds a lock on the stream's readme before the change to it is checked in.
                s.Server.Lock(s.Stream.ItemId, s.Component.ItemId, stream.FindByPath("Project/readme.txt").ItemId, s.Server.CreateContributor("bob", "Bob").ItemId);
                string changeSet = CheckIn(s, "Project/readme.txt", "changed\n");
                ComponentArtifact component = Component(s);
                DeliverOperation deliver = new DeliverOperation(new List<WorkspaceArtifact>(), new List<ComponentArtifact>() { component }, noBaselines, noChangeSets);

                // The component deliver fails and reports the held lock on the readme. The stream
                // keeps an empty history and its original "hello" content.
                Assert.False(deliver.Run(s.Monitor));
                Assert.Equal(stream.FindByPath("Project/readme.txt").ItemId, deliver.Result.LocksWereHeld.Single().VersionableItemId);
                Assert.Empty(stream.History);
                Assert.Equal("hello\n", InStream(s, "Project/readme.txt"));
            }
        }

        [Fact]
        public void IncomingChangeSetsAreAcceptedIntoTheWorkspaceAndTheSandbox()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                RepoChangeSet first = Incoming(s, "Project/readme.txt", "first\n");
                Assert.Equal(first.ItemId, Component(s).component.IncomingChangeSetsAfterBasis.Single().ChangeSetItemId);
                // The detailed accept names the stream as source and the one change set by id; the
                // sandbox file must follow the workspace.
                WorkspaceUpdateByContentAcceptOperation accept = new WorkspaceUpdateByContentAcceptOperation(new List<ParmsWorkspaceAcceptDetailed>() {
                    new ParmsWorkspaceAcceptDetailed() { workspace = Parms(s, s.Workspace), sourceWorkspace = Parms(s, s.Stream), changeSetItemIds = new[] { first.ItemId } }
                }, null);
                Assert.True(accept.Run(s.Monitor));
                Assert.Equal("first\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));

                Incoming(s, "Project/src/main.c", "int main() { return 1; }\n");
                // Accepting the whole workspace as an inverted deliver picks up the remaining
                // incoming change set. Afterwards nothing is incoming, and the workspace history
                // equals the stream's.
                Assert.True(new AcceptAsInvertedDeliverOperation(new List<WorkspaceArtifact>() { Workspace(s) }, new List<ComponentArtifact>(), noBaselines, noChangeSets).Run(s.Monitor));
                Assert.Equal("int main() { return 1; }\n", File.ReadAllText(s.InSandbox("Project/src/main.c")));
                Assert.Empty(Component(s).component.IncomingChangeSetsAfterBasis);
                Assert.Equal(s.Stream.FindComponent(s.Component.ItemId).History, s.Workspace.FindComponent(s.Component.ItemId).History);
            }
        }

        [Fact]
        public void AWorkspaceUpdateIsCancelledWhenPendingChangesAreInTheWay()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                RepoChangeSet incoming = Incoming(s, "Project/readme.txt", "first\n");
                // An unchecked local edit to the very file the incoming change set touches.
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "pending\n");
                WorkspaceUpdateByContentAcceptOperation accept = new WorkspaceUpdateByContentAcceptOperation(null,
                    new List<ParmsAcceptChangeSets>() { new ParmsAcceptChangeSets() { workspace = Parms(s, s.Workspace), changeSetItemIds = new[] { incoming.ItemId } } });

                // With no instruction set, the update fails and changes neither the file on disk
                // nor the workspace history.
                Assert.False(accept.Run(s.Monitor));
                Assert.Equal("pending\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
                Assert.DoesNotContain(incoming.ItemId, s.Workspace.FindComponent(s.Component.ItemId).History);

                // "no": the update goes on and the pending change stays on disk
                accept.PendingChangesDilemma.Instruction.pendingChangesInstruction = "no";
                Assert.True(accept.Run(s.Monitor));
                Assert.Contains(incoming.ItemId, s.Workspace.FindComponent(s.Component.ItemId).History);
                Assert.Equal("pending\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
                // Each of the three update operations fails when given null for both parameter
                // lists.
                Assert.False(new WorkspaceUpdateByContentAcceptOperation(null, null).Run(s.Monitor));
                Assert.False(new WorkspaceUpdateByReplaceComponentOperation(null, null).Run(s.Monitor));
                Assert.False(new WorkspaceUpdateByReplaceInFlowTargetOperation(null, null).Run(s.Monitor));
            }
        }

        [Fact]
        public void AnAcceptedBaselineBringsItsChangeSetsAndNotALaterOne()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                RepoChangeSet first = Incoming(s, "Project/readme.txt", "first\n");
                // The baseline is taken on the stream after "first", and a "later" change set
                // follows it. Accepting the baseline must bring only "first" and set the
                // workspace's baseline.
                RepoBaseline baseline = s.Server.CreateBaseline(s.Stream, s.Component.ItemId, "M2");
                Incoming(s, "Project/readme.txt", "later\n");
                Assert.True(new WorkspaceUpdateByContentAcceptOperation(new List<ParmsWorkspaceAcceptDetailed>() {
                    new ParmsWorkspaceAcceptDetailed() { workspace = Parms(s, s.Workspace), sourceWorkspace = Parms(s, s.Stream), baselineItemIds = new[] { baseline.ItemId } }
                }, null).Run(s.Monitor));
                Assert.Equal(new[] { first.ItemId }, s.Workspace.FindComponent(s.Component.ItemId).History);
                Assert.Equal(baseline.ItemId, s.Workspace.FindComponent(s.Component.ItemId).BaselineId);
                Assert.Equal("first\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
            }
        }

        [Fact]
        public void PendingChangesAreCheckedInFirstOnContinue()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "pending\n");
                CreateBaselineOperation baseline = new CreateBaselineOperation(new List<ComponentArtifact>() { Component(s) }, "1.0", null);
                // "continue" checks the pending edit in before baseline "1.0" is made, so the
                // baseline's readme holds "pending".
                baseline.PendingChangesDilemma.Instruction.pendingChangesInstruction = "continue";
                RunAndAwaitRefresh(s.Workspace, baseline);
                // The workspace component's baseline id is now the one the operation created.
                RepoBaseline made = s.Server.FindBaseline(s.Workspace.FindComponent(s.Component.ItemId).BaselineId);
                Assert.Equal("pending\n", Encoding.UTF8.GetString(s.Server.GetContent(made.Versionables.Single(v => v.Name == "readme.txt").StateId)));
            }
        }

        [Fact]
        public void ComponentsAndWorkspacesAreReplacedAndTheSandboxFollows()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                // The baseline is taken before the outgoing readme change, so replacing the
                // component with it puts "hello" back on disk.
                RepoBaseline baseline = s.Server.CreateBaseline(s.Workspace, s.Component.ItemId, "Start");
                string outgoing = CheckIn(s, "Project/readme.txt", "mine\n");
                Incoming(s, "Project/src/main.c", "int main() { return 1; }\n");

                Assert.True(new WorkspaceUpdateByReplaceComponentOperation(new List<ParmsWorkspaceComponentReplaceWithBaseline>() {
                    new ParmsWorkspaceComponentReplaceWithBaseline() { workspace = Parms(s, s.Workspace), componentItemId = s.Component.ItemId, baselineItemId = baseline.ItemId }
                }, null).Run(s.Monitor));
                Assert.Equal("hello\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));

                // Replacing the workspace then brings in the stream's main.c change and leaves
                // nothing incoming; the operation must also raise a refresh of the workspace.
                RunAndAwaitRefresh(s.Workspace, new WorkspaceUpdateByReplaceWorkspaceOperation(new List<WorkpaceToReplaceArtifact>() { new WorkpaceToReplaceArtifact(Workspace(s), null, true) }));
                Assert.Equal("int main() { return 1; }\n", File.ReadAllText(s.InSandbox("Project/src/main.c")));
                Assert.Empty(Component(s).component.IncomingChangeSetsAfterBasis);

                CheckIn(s, "Project/readme.txt", "for the stream\n");
                // DescribingDTO is taken from the sync view so that the in-flow-target replace has
                // the workspace's sync data.
                WorkspaceWrapper workspace = new WorkspaceWrapper(s.Url, s.Workspace.ItemId, s.Workspace.Name, null, null, false) { DescribingDTO = Workspace(s).contextWorkspace };
                // a wrapper without a sync DTO is passed over
                Assert.True(new WorkspaceUpdateByReplaceInFlowTargetOperation(new List<WorkspaceWrapper>() { workspace, new WorkspaceWrapper(s.Url, s.Stream.ItemId, s.Stream.Name, null, null, true) }, null).Run(s.Monitor));
                // The readme change checked in just before now reaches the stream, and nothing is
                // left outgoing.
                Assert.Equal("for the stream\n", InStream(s, "Project/readme.txt"));
                Assert.Empty(Component(s).component.OutgoingChangeSetsAfterBasis);
            }
        }

        [Fact]
        public void ConflictsAreAutoResolvedOrResolvedWithTheProposedOrTheMergedContent()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                // "mine" adds a line after "hello" and "theirs" adds one before it, so the changes
                // touch different lines. Auto-resolve merges them, resolving 1 conflict, into
                // "theirs", "hello", "mine".
                List<ConflictArtifact> conflicts = Conflicts(s, "Project/readme.txt", "hello\nmine\n", "theirs\nhello\n");
                AutoResolveOperation autoResolve = new AutoResolveOperation(conflicts);
                Assert.True(autoResolve.Run(s.Monitor));
                Assert.Equal(1, autoResolve.Result.NumberConflictsResolved);
                Assert.Equal("theirs\nhello\nmine\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));

                // Both sides now replace the whole content. Auto-resolve still runs without
                // failing, but the conflict is left for the evaluation that follows.
                conflicts = Conflicts(s, "Project/readme.txt", "mine again\n", "theirs again\n");
                Assert.True(new AutoResolveOperation(conflicts).Run(s.Monitor));
                // The conflicts are rebuilt from a fresh sync view taken after the auto-resolve
                // attempt.
                EvaluateResolveWithProposedOperation evaluate = new EvaluateResolveWithProposedOperation(Component(s).component.Unresolved
                    .SelectMany(f => f.Conflicts).Select(c => new ConflictArtifact(Component(s), c)).ToList());
                Assert.True(evaluate.Run(s.Monitor));
                Assert.Equal(conflicts.Single().conflict.VersionableItemId, evaluate.Result.Conflicts.Single().VersionableItemId);
                // Resolving with the proposed content takes the stream's side, "theirs again".
                Assert.True(new ResolveWithProposedOperation(evaluate.Conflicts, evaluate.Cfa).Run(s.Monitor));
                Assert.Equal("theirs again\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));

                conflicts = Conflicts(s, "Project/readme.txt", "mine once more\n", "theirs once more\n");
                // The hand-merged file is what resolving as merged keeps: no conflict remains, and
                // the workspace state holds that content.
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "merged by hand\n");
                Assert.True(new ResolveAsMergedOperation(conflicts).Run(s.Monitor));
                Assert.Empty(Component(s).component.Unresolved);
                Assert.Equal("merged by hand\n", Encoding.UTF8.GetString(s.Server.GetContent(s.InWorkspace("Project/readme.txt").StateId)));
            }
        }

        [Fact]
        public void AChangeSetAcceptedAsAPatchIsMergedIntoTheSandbox()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                // Bob's change set prepends "patched". Accepting it as a patch leaves it pending,
                // and the local edit then appends "local".
                RepoChangeSet incoming = Incoming(s, "Project/readme.txt", "patched\nhello\n");
                client.AcceptAsPatch(s.Sandbox, new ParmsAcceptAsPatch() { repositoryUrl = s.Url, changeSetItemIds = new[] { incoming.ItemId } }, s.Monitor);
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "hello\nlocal\n");

                ChangeSetSyncDTO patch = client.GetPendingPatches(s.Sandbox, new ParmsPendingPatches(), s.Monitor).Patches.Single();
                MergePatchOperation merge = new MergePatchOperation(new List<PatchArtifact>() { new PatchArtifact(s.Sandbox, patch) });
                // The merge applies both edits to the file and leaves no pending patch, either in
                // its result or in the client's list.
                Assert.True(merge.Run(s.Monitor));
                Assert.Empty(merge.Result.PendingPatchIds);
                Assert.Equal("patched\nhello\nlocal\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
                Assert.Empty(client.GetPendingPatches(s.Sandbox, new ParmsPendingPatches(), s.Monitor).Patches);
            }
        }
    }
}
