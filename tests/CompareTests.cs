/*
 * Tests that the compare and merge entry points hand the right files to an external tool. The
 * constructor sets up three different contents for the readme. It installs a shell script as the
 * tool, loads the workspace into the sandbox, checks a new readme state into the workspace and
 * then edits the sandbox copy. Each test runs a compare or a merge and reads back the output file,
 * in which the script wrote the path of each file it was handed followed by that file's lines.
 * OpenCompareEditor.Options is static and shared, so it is set for each test and cleared again in
 * Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.operations;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.service.fsdaemon;
using com.ibm.team.repository.service;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class CompareTests : IDisposable
    {
        /// <summary>Compare options naming a shell script that writes each file it is handed (name, then content) to an output file.</summary>
        private class ToolOptions : IExternalCompareOptions
        {
            /// <summary>
            /// The two-way and three-way arguments pass the script and the output path first, then
            /// the file placeholders. The doubled braces in the format strings produce literal
            /// ${file1Path} style tokens for the compare code to fill in.
            /// </summary>
            public ToolOptions(string script, string output)
            {
                TwoWayExecutable = ThreeWayExecutable = "/bin/sh";
                TwoWayLocalArguments = TwoWayRemoteArguments = String.Format("\"{0}\" \"{1}\" \"${{file1Path}}\" \"${{file2Path}}\"", script, output);
                ThreeWayArguments = String.Format("\"{0}\" \"{1}\" \"${{file1Path}}\" \"${{file2Path}}\" \"${{file3Path}}\"", script, output);
            }

            public bool UseExternal { get { return true; } }
            public bool SupportsMerge { get { return true; } }
            public string TwoWayExecutable { get; private set; }
            public string TwoWayLocalArguments { get; private set; }
            public string TwoWayRemoteArguments { get; private set; }
            public string ThreeWayExecutable { get; private set; }
            public string ThreeWayArguments { get; private set; }
            public string CompareProperties { get; set; }
            public void Save() { }
        }

        private readonly StandIn s = new StandIn();
        private readonly string output;
        private readonly RepoVersionable readme;
        private readonly RepoChangeSet changeSet;
        private readonly RepoChange change;
        private readonly ComponentArtifact component;

        public CompareTests()
        {
            output = Path.Combine(s.Sandbox, "compared.txt");
            string script = Path.Combine(s.Sandbox, "tool.sh");
            // The script shifts the output path off its arguments, then for each remaining file
            // echoes its path and its content. It overwrites the output on each run, so a two-way
            // compare of one-line files yields four lines: path 1, content 1, path 2, content 2.
            File.WriteAllText(script, "out=\"$1\"; shift\nfor f in \"$@\"; do echo \"$f\"; cat \"$f\"; done > \"$out\"\n");
            OpenCompareEditor.Options = new ToolOptions(script, output);
            Client.DefaultInstance.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId,
                new[] { new Client.FoldersInComponent(s.Component.ItemId) }, s.Monitor);
            readme = s.InWorkspace("Project/readme.txt");
            // The workspace gets "hello again" checked in while the sandbox file is rewritten to
            // "hello local". Together with the original "hello", the before state, after state and
            // local file all differ.
            changeSet = s.Server.CreateChangeSet(s.Workspace, s.Component.ItemId, s.Alice.ItemId, "Fix the readme", true);
            change = s.Server.CheckIn(s.Workspace.FindComponent(s.Component.ItemId), changeSet, readme.ItemId, readme, Encoding.UTF8.GetBytes("hello again\n"));
            File.WriteAllText(s.InSandbox("Project/readme.txt"), "hello local\n");
            // Built by hand from sync DTOs naming the same repository, workspace and component, so
            // Change can hang the change set on it without reading a sync view.
            component = new ComponentArtifact(new WorkspaceArtifact(s.Sandbox, new WorkspaceSyncDTO() { RepositoryUrl = s.Url, WorkspaceItemId = s.Workspace.ItemId }),
                new ComponentSyncDTO() { ComponentItemId = s.Component.ItemId, Loaded = true });
        }

        public void Dispose()
        {
            OpenCompareEditor.Options = null;
            s.Dispose();
        }

        /// <summary>
        /// Wraps the readme change from the constructor under the change set with the given status.
        /// The status decides what the test expects to be compared: for Outgoing the before state
        /// against the local file, for Incoming the before state against the after state.
        /// </summary>
        private ChangeArtifact Change(ArtifactStatus status)
        {
            ChangeSetSyncDTO changeSetSync = new ChangeSetSyncDTO() { ChangeSetItemId = changeSet.ItemId, IsActive = true };
            return new ChangeArtifact(new ChangeSetArtifact(component, changeSetSync, status), new ChangeSyncDTO() {
                VersionableItemId = readme.ItemId, VersionableItemType = "file", PathHint = "Project/readme.txt",
                BeforeStateId = change.BeforeStateId, AfterStateId = change.AfterStateId
            });
        }

        private string[] Compared()
        {
            return File.ReadAllLines(output);
        }

        [Fact]
        public void AnOutgoingChangeIsComparedWithTheLocalFileAndAnIncomingOneWithItsAfterState()
        {
            OpenCompareEditor.ToCompare(Change(ArtifactStatus.Outgoing), s.Monitor);
            string[] compared = Compared();
            // Index 1 is the first file's content, the before state "hello". Indexes 2 and 3 are
            // the second file's path and content, here the sandbox file itself.
            Assert.Equal("hello", compared[1]);
            Assert.Equal(new[] { s.InSandbox("Project/readme.txt"), "hello local" }, new[] { compared[2], compared[3] });

            OpenCompareEditor.ToCompare(Change(ArtifactStatus.Incoming), s.Monitor);
            compared = Compared();
            Assert.Equal(new[] { "hello", "hello again" }, new[] { compared[1], compared[3] });
            // The after state is written to a file outside the sandbox before comparing, so the
            // path at index 2 does not contain the sandbox path.
            Assert.DoesNotContain(s.Sandbox, compared[2]);
        }

        [Fact]
        public void AConflictIsMergedWithTheLocalFileTheIncomingStateAndTheirAncestor()
        {
            // Gives one conflict on main.c: "mine" is checked in to the workspace, and "theirs"
            // comes from the stream.
            ConflictArtifact conflict = DeliverTests.Conflicts(s, "Project/src/main.c", "mine\n", "theirs\n").Single();

            // The merge reports no result object, and the tool still ran, as the output read next
            // shows.
            Assert.Null(OpenCompareEditor.ToMerge(conflict, s.Monitor));
            string[] compared = Compared();
            // Three-way order as written by the script: the local file's path and content at 0 and
            // 1, then the incoming state's content at 3, then the ancestor's content at 5, which
            // is main.c's original content.
            Assert.Equal(new[] { s.InSandbox("Project/src/main.c"), "mine" }, new[] { compared[0], compared[1] });
            Assert.Equal(new[] { "theirs", "int main() { return 0; }" }, new[] { compared[3], compared[5] });
        }
    }
}
