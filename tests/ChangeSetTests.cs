/*
 * Tests the change set operations of the filesystem client against a StandIn repository; each test
 * makes its own StandIn in a using block and first loads the workspace into the sandbox. The
 * helpers rebuild artifacts from a fresh sync view on every call, so each step sees the state the
 * step before it left. Component reads the single workspace and its single component. ChangeSet
 * wraps a change set found among the outgoing ones, or else among the suspended ones. InWorkspace
 * reads one change set by id from the repository workspace. The tests cover creating, making
 * current, commenting, relocating and completing change sets; suspending, resuming, reversing and
 * discarding them; refreshing, checking in and undoing edits made on disk; and check-ins stopped
 * by encoding or line delimiter problems.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using com.ibm.team.filesystem.client.operations;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.repository.service;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class ChangeSetTests
    {
        private static readonly Client client = Client.DefaultInstance;

        /// <summary>The component of alice's workspace as the pending changes view shows it, from the sync view.</summary>
        private static ComponentArtifact Component(StandIn s)
        {
            // Single asserts that the sync view holds exactly one workspace with exactly one
            // component; a second of either makes the call throw.
            WorkspaceSyncDTO workspace = client.GetSyncView(s.Sandbox, s.Monitor).Workspaces.Single();
            return new ComponentArtifact(new WorkspaceArtifact(s.Sandbox, workspace), workspace.Components.Single());
        }

        private static ChangeSetArtifact ChangeSet(StandIn s, string changeSetItemId)
        {
            ComponentArtifact component = Component(s);
            // Outgoing change sets are searched first; any change set not found there must be
            // suspended, and Single throws if it is in neither list.
            ChangeSetSyncDTO outgoing = component.component.OutgoingChangeSetsAfterBasis.FirstOrDefault(c => c.ChangeSetItemId == changeSetItemId);
            return outgoing != null ? new ChangeSetArtifact(component, outgoing, ArtifactStatus.Outgoing)
                : new ChangeSetArtifact(component, component.workspaceArtifact.contextWorkspace.SuspendedChangeSets.Single(c => c.ChangeSetItemId == changeSetItemId), ArtifactStatus.Suspended);
        }

        private static ChangeSetSyncDTO InWorkspace(StandIn s, string changeSetItemId)
        {
            // This reads from the repository workspace rather than from the sync view, so it
            // reports flags such as IsCurrent and IsActive as the workspace holds them.
            return client.GetChangeSetInWorkspace(s.Repository, s.Workspace.ItemId, changeSetItemId, s.Monitor);
        }

        private static ParmsWorkspace Workspace(StandIn s)
        {
            // The workspace is named by repository URL and item id, the form the suspend and undo
            // parameters take.
            return new ParmsWorkspace() { repositoryUrl = s.Url, workspaceItemId = s.Workspace.ItemId };
        }

        [Fact]
        public void ChangeSetsAreCreatedMadeCurrentCommentedCompletedAndTheirChangesRelocated()
        {
            using (StandIn s = new StandIn())
            {
                // Loading puts the Project files on disk, so the tests can edit them through
                // InSandbox paths.
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                // Kept so the readme can be found by item id in the change sets and its state
                // compared later.
                RepoVersionable readme = s.InWorkspace("Project/readme.txt");
                // Two artifacts for the same component give two new change sets; the last one
                // created, Result[1], is expected to be current.
                CreateChangeSetOperation create = new CreateChangeSetOperation(new List<ComponentArtifact>() { Component(s), Component(s) });
                Assert.True(create.Run(s.Monitor));
                string first = create.Result[0].ChangeSetItemId, second = create.Result[1].ChangeSetItemId;
                Assert.True(InWorkspace(s, second).IsCurrent);

                // The first change set is made current before the edit is checked in, so the
                // readme change lands in it and the relocation can then move it out.
                new SetCurrentChangeSetOperation(ChangeSet(s, first)).Run(s.Monitor);
                new EditChangeSetCommentOperation(s.Url, new[] { first }, "Fix the readme").Run(s.Monitor);
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "changed\n");
                client.CheckInChanges(s.Sandbox, s.InSandbox("Project/readme.txt"), s.Monitor);

                ChangeSetSyncDTO current = InWorkspace(s, first);
                Assert.True(current.IsCurrent);
                Assert.Equal("Fix the readme", current.ChangeSetComment);
                ChangeSetArtifact firstArtifact = ChangeSet(s, first);
                // The change is found in the first change set by the readme's item id and moved
                // into the second; the result must name the second as its only committed change
                // set.
                RelocateOperation relocate = new RelocateOperation(s.Sandbox, s.Url, s.Workspace.ItemId,
                    new List<ChangeArtifact>() { new ChangeArtifact(firstArtifact, client.FindChangeForFile(firstArtifact.changeSet, readme.ItemId)) }, ChangeSet(s, second).changeSet);
                Assert.True(relocate.Run(s.Monitor));

                Assert.Equal(second, relocate.Result.CommittedChangeSetIds.Single());
                // After the move, the first change set has no change for the readme and the second
                // has one.
                Assert.Null(client.FindChangeForFile(InWorkspace(s, first), readme.ItemId));
                Assert.NotNull(client.FindChangeForFile(InWorkspace(s, second), readme.ItemId));

                // Completing the change set is checked on both sides: it is no longer active in
                // the workspace, and the server marks it complete.
                new CompleteOperation(new List<ChangeSetArtifact>() { ChangeSet(s, second) }).Run(s.Monitor);
                Assert.False(InWorkspace(s, second).IsActive);
                Assert.True(s.Server.FindChangeSet(second).Complete);
            }
        }

        [Fact]
        public void ChangeSetsAreSuspendedResumedReversedAndDiscarded()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                RepoVersionable readme = s.InWorkspace("Project/readme.txt");
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "changed\n");
                // Checking in the edited readme must produce exactly one change set, and the rest
                // of the test works with its id.
                string changeSet = client.CheckInChanges(s.Sandbox, s.InSandbox("Project/readme.txt"), s.Monitor).CommittedChangeSetIds.Single();

                // Suspending restores both the file on disk ("hello\n", as loaded) and the
                // readme's state in the workspace to what they were before the check-in.
                client.SuspendChangeSets(s.Sandbox, new ParmsSuspendChangeSets() { workspace = Workspace(s), changeSetItemIds = new[] { changeSet } }, s.Monitor);
                Assert.Equal("hello\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
                Assert.Equal(readme.StateId, s.InWorkspace("Project/readme.txt").StateId);

                // ChangeSet now finds the change set among the suspended ones, so the artifact has
                // Suspended status; resuming brings the edit back to disk.
                Assert.True(new ResumeOperation(new List<ChangeSetArtifact>() { ChangeSet(s, changeSet) }).Run(s.Monitor));
                Assert.Equal("changed\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));

                ReverseChangeSetOperation reverse = new ReverseChangeSetOperation(s.Url, new[] { changeSet });
                reverse.Run(s.Monitor);
                // Reversing is checked only through its result: one patch with one change whose
                // after state is the readme's state from before the edit.
                Assert.Equal(readme.StateId, reverse.Result.Patches.Single().Changes.Single().Changes.Single().AfterStateId);

                // Discarding removes the change set from the outgoing list and puts the original
                // content back on disk.
                Assert.True(new DiscardOperation(s.Url, s.Workspace.ItemId, new[] { changeSet }).Run(s.Monitor));
                Assert.Equal("hello\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
                Assert.Empty(Component(s).component.OutgoingChangeSetsAfterBasis);

                // A new empty change set is suspended and then discarded while suspended, which
                // must leave the component with no suspended change sets.
                string other = client.CreateNewChangeSet(s.Sandbox, s.Url, s.Workspace.ItemId, s.Component.ItemId, s.Monitor).ChangeSetItemId;
                client.SuspendChangeSets(s.Sandbox, new ParmsSuspendChangeSets() { workspace = Workspace(s), changeSetItemIds = new[] { other } }, s.Monitor);
                new DiscardSuspendedChangeSetOperation(new List<ChangeSetArtifact>() { ChangeSet(s, other) }).Run(s.Monitor);
                Assert.Empty(s.Workspace.FindComponent(s.Component.ItemId).Suspended);
            }
        }

        [Fact]
        public void DiscardAndResumeAreCancelledWhenPendingChangesOrActiveChangeSetsAreInTheWay()
        {
            using (StandIn s = new StandIn())
            {
                // The setup builds three things in the way: a suspended change set that edits the
                // readme, an active change set that edits it again, and an edit on disk that is
                // not checked in.
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "changed\n");
                string suspended = client.CheckInChanges(s.Sandbox, s.InSandbox("Project/readme.txt"), s.Monitor).CommittedChangeSetIds.Single();
                client.SuspendChangeSets(s.Sandbox, new ParmsSuspendChangeSets() { workspace = Workspace(s), changeSetItemIds = new[] { suspended } }, s.Monitor);
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "again\n");
                string active = client.CheckInChanges(s.Sandbox, s.InSandbox("Project/readme.txt"), s.Monitor).CommittedChangeSetIds.Single();
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "pending\n");

                ResumeOperation resume = new ResumeOperation(new List<ChangeSetArtifact>() { ChangeSet(s, suspended) });
                // Resume refuses and names the active change set as the one that overlaps the
                // suspended change set.
                Assert.False(resume.Run(s.Monitor));
                Assert.Equal(active, resume.Result.OverlappingChangeSetIds.Single());
                // Discard also refuses, and the two checks below show that nothing changed: the
                // pending edit is still on disk and the change set is still in the component's
                // history.
                Assert.False(new DiscardOperation(s.Url, s.Workspace.ItemId, new[] { active }).Run(s.Monitor));
                Assert.Equal("pending\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
                Assert.Contains(active, s.Workspace.FindComponent(s.Component.ItemId).History);
            }
        }

        [Fact]
        public void EditsOnDiskAreRefreshedCheckedInAndUndone()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                RepoVersionable readme = s.InWorkspace("Project/readme.txt");
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "changed\n");
                File.WriteAllText(s.InSandbox("Project/new.txt"), "new\n");
                // The test makes three kinds of edit: a modified file, a new file and a deleted
                // file.
                File.Delete(s.InSandbox("Project/src/main.c"));

                // Before the refresh the sync view shows no unresolved changes; the edits on disk
                // only show up after RefreshResources.
                Assert.Empty(Component(s).component.Unresolved);
                client.RefreshResources(s.Sandbox, new[] { s.InSandbox("Project") }, s.Monitor);
                ComponentArtifact component = Component(s);
                // 3 is one change each for readme.txt, new.txt and main.c.
                Assert.Equal(3, component.component.Unresolved.Sum(f => f.LocalChanges.Length));

                // Checks in every unresolved change of the component under the comment "Edits".
                CheckInOperation checkIn = new CheckInOperation(null, new List<ComponentArtifact>() { component }, null, "Edits");
                Assert.True(checkIn.Run(s.Monitor));
                ChangeSetSyncDTO changeSet = InWorkspace(s, checkIn.Result.CommittedChangeSetIds.Single());
                Assert.Equal("Edits", changeSet.ChangeSetComment);
                Assert.Equal(3, changeSet.Changes.Sum(f => f.Changes.Length));
                // The server's content for each new state must match what was written to disk, and
                // the deleted main.c must be gone from the workspace.
                Assert.Equal("changed\n", Encoding.UTF8.GetString(s.Server.GetContent(s.InWorkspace("Project/readme.txt").StateId)));
                Assert.Equal("new\n", Encoding.UTF8.GetString(s.Server.GetContent(s.InWorkspace("Project/new.txt").StateId)));
                Assert.Null(s.InWorkspace("Project/src/main.c"));

                File.WriteAllText(s.InSandbox("Project/readme.txt"), "again\n");
                // The path is relative to the sandbox; undoing the local edit brings back the
                // checked-in "changed\n", not the original content.
                client.UndoLocalChanges(s.Sandbox, new ParmsUndoLocalChanges() { sandboxPath = s.Sandbox, paths = new[] { "Project/readme.txt" } }, s.Monitor);
                Assert.Equal("changed\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));

                // Undoing the readme's checked-in change restores the original content and state,
                // and leaves 2 changes (new.txt and main.c) in the change set.
                client.UndoCheckedInChanges(s.Sandbox, new ParmsUndoCheckedInChanges() {
                    workspace = Workspace(s), changeSetItemId = changeSet.ChangeSetItemId, versionableItemIds = new[] { readme.ItemId }
                }, s.Monitor);
                Assert.Equal("hello\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
                Assert.Equal(readme.StateId, s.InWorkspace("Project/readme.txt").StateId);
                Assert.Equal(2, InWorkspace(s, changeSet.ChangeSetItemId).Changes.Sum(f => f.Changes.Length));
            }
        }

        [Fact]
        public void ARefreshTakesSandboxRelativePathsAndTheFullPathsAfterThem()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "changed\n");
                File.Delete(s.InSandbox("Project/src/main.c"));

                // Mixes the relative "Project/src" with a full path; both are honoured, giving 2
                // changes: the deleted main.c and the modified readme.
                client.RefreshResources(s.Sandbox, new[] { "Project/src", s.InSandbox("Project/readme.txt") }, s.Monitor);
                Assert.Equal(2, Component(s).component.Unresolved.Sum(f => f.LocalChanges.Length));
            }
        }

        [Fact]
        public void BytesNotValidUtf8CancelACheckInUnlessTheCommitDilemmaSaysContinue()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                RepoVersionable readme = s.InWorkspace("Project/readme.txt");
                // The bytes 0xff and 0xfe never occur in valid UTF-8, so the encoding check must
                // catch this file.
                File.WriteAllBytes(s.InSandbox("Project/readme.txt"), new byte[] { (byte)'h', 0xff, 0xfe, (byte)'\n' });
                CheckInOperation checkIn = new CheckInOperation(null, new List<ComponentArtifact>() { Component(s) }, null, "Bytes");

                // The first run stops, reports the file by its path segments and leaves the
                // readme's repository state unchanged.
                Assert.False(checkIn.Run(s.Monitor));
                Assert.Equal(new[] { "Project", "readme.txt" }, checkIn.Result.EncodingFailures.Single().Shareable.RelativePath.Segments);
                Assert.Equal(readme.StateId, s.InWorkspace("Project/readme.txt").StateId);

                // The same operation instance is run again after its dilemma instruction is set to
                // "continue", and this time the check-in goes through.
                checkIn.CommitDilemma.Instruction.encodingDilemmaHandler.generalEncodingErrorInstruction = "continue";
                Assert.True(checkIn.Run(s.Monitor));
                Assert.NotEqual(readme.StateId, s.InWorkspace("Project/readme.txt").StateId);
            }
        }

        [Fact]
        public void MixedLineDelimitersCancelACheckInUnlessTheCommitDilemmaSaysContinue()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                RepoVersionable readme = s.InWorkspace("Project/readme.txt");
                // One CRLF and one LF in the same file make the line delimiters mixed.
                File.WriteAllText(s.InSandbox("Project/readme.txt"), "a\r\nb\n");
                client.RefreshResources(s.Sandbox, new[] { s.InSandbox("Project") }, s.Monitor);
                ComponentArtifact component = Component(s);
                // The check-in artifact is built from every unresolved local change of the
                // component, found after the refresh above.
                CheckInOperation checkIn = new CheckInOperation(null, null,
                    new CheckInArtifact(component, component.component.Unresolved.SelectMany(f => f.LocalChanges).ToList(), null, true), "Mixed");

                // The first run stops, reports the file and leaves its state unchanged.
                Assert.False(checkIn.Run(s.Monitor));
                Assert.Equal(new[] { "Project", "readme.txt" }, checkIn.Result.LineDelimiterFailures.Single().FileName.Segments);
                Assert.Equal(readme.StateId, s.InWorkspace("Project/readme.txt").StateId);

                checkIn.CommitDilemma.Instruction.lineDelimiterDilemmaHandler.generalLineDelimiterErrorInstruction = "continue";
                Assert.True(checkIn.Run(s.Monitor));
                // The stored content keeps both delimiters byte for byte, so continuing does not
                // convert them.
                Assert.Equal("a\r\nb\n", Encoding.UTF8.GetString(s.Server.GetContent(s.InWorkspace("Project/readme.txt").StateId)));
                // This path at the sandbox root is outside the Project folder, and the test
                // expects CheckInChanges to return null for it rather than a result.
                Assert.Null(client.CheckInChanges(s.Sandbox, Path.Combine(s.Sandbox, "unshared.txt"), s.Monitor));
            }
        }
    }
}
