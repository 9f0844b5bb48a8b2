// Stand-in for the Jazz SDK's com.ibm.team.repository (the exception of failed repository operations).
using System;
using System.Runtime.Serialization;

namespace com.ibm.team.repository {

    /// <summary>
    /// A repository operation failed. RemoteExceptionType names the server side exception class when the
    /// failure was reported by the server (e.g. "com.ibm.team.repository.client.ServerVersionCheckException").
    /// Serializable, so that it passes through the remoting proxies of the stand-in services.
    /// </summary>
    [Serializable]
    public class TeamRepositoryException : Exception {
        public TeamRepositoryException(string message) : base(message) {
        }

        public TeamRepositoryException(string message, Exception innerException) : base(message, innerException) {
        }

        public TeamRepositoryException(string message, string remoteExceptionType) : base(message) {
            RemoteExceptionType = remoteExceptionType;
        }

        protected TeamRepositoryException(SerializationInfo info, StreamingContext context) : base(info, context) {
            RemoteExceptionType = info.GetString("RemoteExceptionType");
        }

        public string RemoteExceptionType { get; set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("RemoteExceptionType", RemoteExceptionType);
        }
    }
}
