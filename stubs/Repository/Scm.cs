// Stand-in for the Jazz SDK's com.ibm.team.scm (workspaces, components and versionables as items of the repository).
namespace com.ibm.team.scm {

    /// <summary>A reference to an item of the repository (e.g. the owner of a workspace).</summary>
    public class ItemHandle {
        public string ItemId { get; set; }
        /// <summary>"Contributor", "ProjectArea" or "TeamArea" for owners.</summary>
        public string ItemType { get; set; }
    }

    /// <summary>A workspace or (Stream) a stream.</summary>
    public class Workspace {
        public string ItemId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Stream { get; set; }
        public ItemHandle Owner { get; set; }
    }

    public class Component {
        /// <summary>The component's id ("new" for a component still to be created).</summary>
        public string ItemId { get; set; }
        public string Name { get; set; }
        public FolderHandle RootFolder { get; set; }
    }

    public class FolderHandle {
        public string ItemId { get; set; }
    }

    /// <summary>A file or folder of a component.</summary>
    public class Versionable {
        public string ItemId { get; set; }
        public string Name { get; set; }
    }
}
