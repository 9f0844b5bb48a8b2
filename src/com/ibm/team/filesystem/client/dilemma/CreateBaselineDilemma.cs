using com.ibm.team.filesystem.client.rest.parameters;

namespace com.ibm.team.filesystem.client.dilemma
{
    /// <summary>
    /// Contains dilemma handlers for create baseline operation.
    /// This does not imply that these handlers will be invoked only for create baseline. 
    /// They could be used by any command that uses create baseline as a composite operation.
    /// </summary>
    public class CreateBaselineDilemma
    {
        private static ParmsCreateBaselineDilemmaHandler createBaselineDH;

        public static ParmsCreateBaselineDilemmaHandler DefaultInstance
        {
            // Each read builds a fresh handler, so a caller may change the returned object without
            // affecting later reads; the static field only keeps the latest.
            get
            {
                createBaselineDH = new ParmsCreateBaselineDilemmaHandler();
                createBaselineDH.conflictedConfigurationsDirection = "cancel";

                return createBaselineDH;
            }
        }
    }
}
