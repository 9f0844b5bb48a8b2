// Stand-in for the Jazz repository server: its work items (summary, state, parent, linked change sets, reviewers) and the links of change sets to OSLC change requests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.ibm.team.repository.service {

    public partial class RepositoryStandIn {
        public List<RepoWorkItem> WorkItems = new List<RepoWorkItem>();
        /// <summary>Links of change sets of this repository to change requests (OSLC resources, here or elsewhere).</summary>
        public List<RepoOslcLink> OslcLinks = new List<RepoOslcLink>();

        /// <summary>Creates a work item numbered after the last one, below a parent work item when one is given.</summary>
        public RepoWorkItem CreateWorkItem(string summary, string parentItemId) {
            lock (this) {
                var workItem = new RepoWorkItem { ItemId = NewItemId(), Id = WorkItems.Count + 1, Summary = summary, ParentItemId = parentItemId };
                WorkItems.Add(workItem);
                return workItem;
            }
        }

        /// <summary>The work item with that item id or number; null when none.</summary>
        public RepoWorkItem FindWorkItem(string itemIdOrNumber) {
            lock (this) {
                return WorkItems.FirstOrDefault(w => w.ItemId == itemIdOrNumber || w.Id.ToString() == itemIdOrNumber);
            }
        }

        /// <summary>The OSLC resource URI of a work item of this repository.</summary>
        public string WorkItemUri(RepoWorkItem workItem) {
            return Url.TrimEnd('/') + "/resource/itemName/com.ibm.team.workitem.WorkItem/" + workItem.Id;
        }

        /// <summary>The work item that an OSLC resource URI names; null when it names none of this repository.</summary>
        public RepoWorkItem FindWorkItemByUri(string uri) {
            lock (this) {
                return WorkItems.FirstOrDefault(w => String.Equals(WorkItemUri(w), uri, StringComparison.OrdinalIgnoreCase));
            }
        }
    }

    public class RepoWorkItem {
        public string ItemId;
        public int Id;
        public string Summary;
        public string ParentItemId;
        public string State = "New";
        /// <summary>Item ids of the change sets linked to the work item.</summary>
        public List<string> ChangeSetIds = new List<string>();
        /// <summary>Item ids of the contributors asked to review the work item's change sets.</summary>
        public List<string> ReviewerIds = new List<string>();
    }

    /// <summary>A link from a change set to a change request; TargetRepositoryUrl names the repository holding it when known.</summary>
    public class RepoOslcLink {
        public string ChangeSetId;
        public string TargetUri;
        public string Label;
        public string TargetRepositoryUrl;
    }
}
