/*
 * Provides a missing-storage-merger handler whose general instruction is "cancel".
 */
namespace com.ibm.team.filesystem.client.dilemma {
    using System;
    using com.ibm.team.filesystem.rest.client.changeset;
    using com.ibm.team.filesystem.rest.client.core;

    using com.ibm.team.filesystem.client.rest.parameters;
	
	public class MissingStorageMergerDilemma
	{
        private static ParmsMissingStorageMergerDilemmaHandler missingStorageMergerDH;
        public const String GENERAL_CONTENT_TYPE = "org.eclipse.core.runtime.text";
		
		/// <summary>
		/// Each read builds a new object and overwrites the static field, so two callers never
		/// receive the same instance from this property.
		/// </summary>
		public static ParmsMissingStorageMergerDilemmaHandler DefaultInstance
		{
			get {  
				missingStorageMergerDH = new ParmsMissingStorageMergerDilemmaHandler();
				missingStorageMergerDH.generalStorageMergerInstruction = "cancel";
				return missingStorageMergerDH;
			}
		}
	}
}
