using com.ibm.team.filesystem.client.rest.parameters;

namespace com.ibm.team.filesystem.client.dilemma
{
    /// <summary>
    /// Contains dilemma handlers for deliver operation.
    /// This does not imply that these handlers will be invoked only for deliver. 
    /// They could be used by any command that uses deliver as a composite operation.
    /// </summary>
    public class DeliverDilemma
    {
        private static ParmsDeliverDilemmaHandler deliverDH;

        public static ParmsDeliverDilemmaHandler DefaultInstance
        {
            // Each read returns a fresh handler with both flow choices set to cancel, so caller
            // changes never carry over to later reads.
            get
            {
                deliverDH = new ParmsDeliverDilemmaHandler();
                deliverDH.flowComponents = "cancel";
                deliverDH.flowToNonDefault = "cancel";

                return deliverDH;
            }
        }
    }
}
