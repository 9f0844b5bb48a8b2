// Stand-in for the Jazz SDK's com.ibm.team.filesystem.common.exceptions (a lock asked for in a flow target that is not a stream).
using System;
using System.Runtime.Serialization;

namespace com.ibm.team.filesystem.common.exceptions
{
    [Serializable]
    public class FlowTargetIsNotStreamException : Exception
    {
        public FlowTargetIsNotStreamException(string message) : base(message)
        {
        }

        protected FlowTargetIsNotStreamException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
