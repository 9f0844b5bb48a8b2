// Stand-in for the Jazz SDK's com.ibm.team.scm.common (the workspace and stream working copies as the registries read them: item, parent, display name).
using com.ibm.team.process.common;
using com.ibm.team.repository.common;
using com.ibm.team.scm;

namespace com.ibm.team.scm.common {

    public partial class WorkspaceWorkingCopy {
        /// <summary>The workspace item.</summary>
        public Workspace DTO {
            get { return Workspace; }
            set { Workspace = value; }
        }

        /// <summary>The repository the workspace is in.</summary>
        public ITeamRepository Parent {
            get { return Repository; }
        }
    }

    public partial class StreamWorkingCopy {
        /// <summary>The stream item.</summary>
        public Workspace DTO {
            get { return Stream; }
            set { Stream = value; }
        }

        public ProjectAreaWorkingCopy ParentProjectArea {
            get { return ProjectArea; }
            set { ProjectArea = value; }
        }

        /// <summary>The owning team area; null when the project area owns the stream.</summary>
        public TeamAreaWorkingCopy ParentTeamArea {
            get { return TeamArea; }
            set { TeamArea = value; }
        }

        /// <summary>The repository the stream is in.</summary>
        public ITeamRepository Repository {
            get { return ProjectArea == null ? null : ProjectArea.Parent; }
        }

        /// <summary>The stream's name, followed by its owning team area's name when a team area owns it.</summary>
        public string DisplayName { get; private set; }

        public void UpdateDisplayName() {
            DisplayName = TeamArea == null ? Stream.Name : Stream.Name + " (" + TeamArea.Name + ")";
        }
    }
}
