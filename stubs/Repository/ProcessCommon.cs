// Stand-in for the Jazz SDK's com.ibm.team.process.common (working copies of project areas, team areas and contributors).
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.repository.common;

namespace com.ibm.team.process.common {

    public class ProjectAreaWorkingCopy {
        /// <summary>The repository the project area is in.</summary>
        public ITeamRepository Parent { get; set; }
        /// <summary>The project area item (its ItemId is the project area's id).</summary>
        public RepoItemDTO DTO { get; set; }
        public ProjectAreaState State { get; set; }
    }

    public enum ProjectAreaState {
        STARTED,
        ARCHIVED
    }

    public class TeamAreaWorkingCopy {
        public string ItemId { get; set; }
        public string Name { get; set; }
        public ProjectAreaWorkingCopy ProjectArea { get; set; }
    }

    public class ContributorWorkingCopy {
        public string ItemId { get; set; }
    }
}
