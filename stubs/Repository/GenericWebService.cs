// Stand-in for the Jazz SDK's generic web content interface of a repository (com.ibm.team.repository.service.rest.IGenericWebService) and its OSLC failure (com.ibm.team.repository.OSLCTeamRepositoryException).
using System;
using System.Net;
using System.Runtime.Serialization;

namespace com.ibm.team.repository.service.rest {

    /// <summary>Reads and writes web documents by URI through the repository (e.g. OSLC change requests of a provider).</summary>
    public interface IGenericWebService {
        void setAcceptHeader(string accept);
        byte[] getContent(string uri);
        void putContent(string uri, string body);
    }
}

namespace com.ibm.team.repository {

    /// <summary>The HTTP answer of a failed OSLC request (its headers).</summary>
    [Serializable]
    public class OSLCHttpResponse {
        public WebHeaderCollection Headers = new WebHeaderCollection();
    }

    /// <summary>An OSLC request failed; httpResponse holds the provider's answer (e.g. X-jazz-web-oauth-url when it asks for a login).</summary>
    [Serializable]
    public class OSLCTeamRepositoryException : TeamRepositoryException {
        public OSLCHttpResponse httpResponse;

        public OSLCTeamRepositoryException(string message, OSLCHttpResponse httpResponse) : base(message) {
            this.httpResponse = httpResponse;
        }

        protected OSLCTeamRepositoryException(SerializationInfo info, StreamingContext context) : base(info, context) {
            httpResponse = (OSLCHttpResponse)info.GetValue("httpResponse", typeof(OSLCHttpResponse));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("httpResponse", httpResponse);
        }
    }
}
