/*
 * Identity records for sync bookkeeping: LoadedComponent names a component by repository URL,
 * workspace id and component id, and TargetWorkspace names a workspace by repository URL and
 * workspace id. Both override Equals and GetHashCode field by field, so instances built separately
 * from the same ids compare equal and can serve as set or dictionary keys.
 */
using System;

namespace com.ibm.team.filesystem.client
{
    public class LoadedComponent
    {
        public string repositoryUrl;
        public string workspaceItemId;
        public string componentItemId;

        public LoadedComponent(string repositoryUrl, string workspaceItemId, string componentItemId)
        {
            this.repositoryUrl = repositoryUrl;
            this.workspaceItemId = workspaceItemId;
            this.componentItemId = componentItemId;            
        }

        public override bool Equals(object obj)
        {
            // Equality needs the exact same runtime type, so an instance of a subclass never
            // equals a base instance even when all ids match.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            LoadedComponent comp = (LoadedComponent)obj;

            // String.Equals here is ordinal and case-sensitive. The fields on this side must be
            // non-null, because each is dereferenced before it is compared.
            return repositoryUrl.Equals(comp.repositoryUrl) && workspaceItemId.Equals(comp.workspaceItemId) && componentItemId.Equals(comp.componentItemId);
        }

        public override int GetHashCode()
        {
            // XOR of the three hashes stays consistent with Equals. Swapping ids between fields
            // gives the same hash, but such objects still compare unequal.
            return repositoryUrl.GetHashCode() ^ workspaceItemId.GetHashCode() ^ componentItemId.GetHashCode();
        }
    }

    public class TargetWorkspace
    {
        public string RepositoryUrl {get; set;}
        public string WorkspaceItemId {get; set;}

        public TargetWorkspace(string repositoryUrl, string workspaceItemId)
        {
            RepositoryUrl = repositoryUrl;
            WorkspaceItemId = workspaceItemId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            TargetWorkspace comp = (TargetWorkspace)obj;

            // Same rule as LoadedComponent: same type, then an ordinal match of both ids.
            return RepositoryUrl.Equals(comp.RepositoryUrl) && WorkspaceItemId.Equals(comp.WorkspaceItemId);
        }

        public override int GetHashCode()
        {
            return RepositoryUrl.GetHashCode() ^ WorkspaceItemId.GetHashCode();
        }
    }
}
