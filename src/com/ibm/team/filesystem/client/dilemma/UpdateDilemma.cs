/*
 * Builds an update dilemma handler that continues both when items are inaccessible for update and
 * when sibling shares would be added.
 */
namespace com.ibm.team.filesystem.client.dilemma {
    using com.ibm.team.filesystem.client.resources;
    using com.ibm.team.filesystem.client.rest.parameters;
    using System.Windows;

    using com.ibm.team.filesystem.rest.client.changeset;
    using com.ibm.team.filesystem.rest.client.core;

    public class UpdateDilemma {
        /// <summary>
        /// Readonly fixes which object Instruction returns, but callers can still change that
        /// object's fields.
        /// </summary>
        private readonly ParmsUpdateDilemmaHandler parmsDilemmaHandler;

		public UpdateDilemma ()
		{
			parmsDilemmaHandler = new ParmsUpdateDilemmaHandler ();
			parmsDilemmaHandler.inaccessibleForUpdateInstruction = "continue";
			parmsDilemmaHandler.siblingSharesToAddInstruction = "continue";
        }
		
		public ParmsUpdateDilemmaHandler Instruction {
			get { return parmsDilemmaHandler; }
		}
    }
}
