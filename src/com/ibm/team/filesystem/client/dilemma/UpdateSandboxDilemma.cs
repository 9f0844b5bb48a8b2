/*
 * Builds a sandbox update handler from two nested handlers: backup enabled, and "continue" for
 * deleted content. Instruction always returns the same object built here, so callers that change
 * its fields affect every later use of this instance.
 */
namespace com.ibm.team.filesystem.client.dilemma {
    using System.Windows;
    using com.ibm.team.filesystem.client.resources;
    using com.ibm.team.filesystem.client.rest.parameters;

    using com.ibm.team.filesystem.rest.client.changeset;
    using com.ibm.team.filesystem.rest.client.core;

    public class UpdateSandboxDilemma {
        private readonly ParmsSandboxUpdateDilemmaHandler parmsDilemmaHandler;

		public UpdateSandboxDilemma()
		{
			parmsDilemmaHandler = new ParmsSandboxUpdateDilemmaHandler();
			// The nested handlers must be attached here; a bare ParmsSandboxUpdateDilemmaHandler
			// carries neither setting.
			ParmsBackupDilemmaHandler backupDilemmaHandler = new ParmsBackupDilemmaHandler();
            backupDilemmaHandler.backupEnabled = true;
			parmsDilemmaHandler.backupDilemmaHandler = backupDilemmaHandler;
			ParmsDeletedContentDilemmaHandler deletedDilemmaHandler = new ParmsDeletedContentDilemmaHandler();
			// Deleted content is continued past rather than stopping the update.
			deletedDilemmaHandler.deletedContentDirection = "continue";
			parmsDilemmaHandler.deletedContentDilemmaHandler = deletedDilemmaHandler;
		}
		public ParmsSandboxUpdateDilemmaHandler Instruction {
			get { return parmsDilemmaHandler; }
		}
	}
}
