/*
 * Supplies a workspace update handler that continues past stale data and disconnected components
 * and cancels in the five other listed situations.
 */
namespace com.ibm.team.filesystem.client.dilemma {
    using System.Windows;
    using com.ibm.team.filesystem.client.resources;
    using com.ibm.team.filesystem.client.rest.parameters;

    using com.ibm.team.filesystem.rest.client.changeset;
    using com.ibm.team.filesystem.rest.client.core;

    public class WorkspaceUpdateDilemma {
        private static ParmsWorkspaceUpdateDilemmaHandler workspaceUpdateDH;

		/// <summary>
		/// Each read builds a new handler and overwrites the static field, so changes to one
		/// returned instance do not carry into the next read.
		/// </summary>
		public static ParmsWorkspaceUpdateDilemmaHandler DefaultInstance {
			get {  
                workspaceUpdateDH = new ParmsWorkspaceUpdateDilemmaHandler();
				workspaceUpdateDH.staleDataDirection = "continue";
				workspaceUpdateDH.disconnectedComponentsDirection = "continue";
                // From here on every direction is "cancel".
                workspaceUpdateDH.componentFlowDirection = "cancel";
                workspaceUpdateDH.componentReplacementCandidatesDirection = "cancel";
                workspaceUpdateDH.activeChangeSetsDirection = "cancel";
                workspaceUpdateDH.activeChangeSetsOverlapDirection = "cancel";
                workspaceUpdateDH.gapDirection = "cancel";
				return workspaceUpdateDH;
			}
		}
	}
}
