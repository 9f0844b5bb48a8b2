// Stand-in for the Jazz repository server: the change request documents of OSLC providers it reaches by URI (its generic web content service), with their back links to change sets, and providers that ask for an OAuth login.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace com.ibm.team.repository.service {

    public partial class RepositoryStandIn {
        /// <summary>The change requests reached through this repository, by URI.</summary>
        public List<RepoChangeRequest> ChangeRequests = new List<RepoChangeRequest>();
        /// <summary>Providers that ask for an OAuth login: the URI their resources start with, and the token their login hands out.</summary>
        public Dictionary<string, string> OAuthProviders = new Dictionary<string, string>();

        public RepoChangeRequest AddChangeRequest(string uri, string title) {
            lock (this) {
                var changeRequest = new RepoChangeRequest { Uri = uri, Title = title };
                ChangeRequests.Add(changeRequest);
                return changeRequest;
            }
        }
    }

    /// <summary>A change request of an OSLC provider and the change sets it tracks (its back links).</summary>
    public class RepoChangeRequest {
        public const string OSLC_CM = "http://open-services.net/xmlns/cm/1.0/";
        public const string CALM = "http://jazz.net/xmlns/prod/jazz/calm/1.0/";
        public const string RDF = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";

        public string Uri;
        public string Title;
        public List<RepoBackLink> BackLinks = new List<RepoBackLink>();

        /// <summary>Where the collection of tracked change sets is written.</summary>
        public string CollectionUri {
            get { return Uri + "/tracksChanges"; }
        }

        /// <summary>The change request as the provider answers it (OSLC CM 1.0).</summary>
        public string ToXml() {
            var xml = new StringBuilder();
            xml.AppendFormat("<?xml version=\"1.0\" encoding=\"UTF-8\"?><oslc_cm:ChangeRequest xmlns:oslc_cm=\"{0}\" xmlns:calm=\"{1}\" xmlns:rdf=\"{2}\" rdf:about=\"{3}\">",
                OSLC_CM, CALM, RDF, SecurityElement.Escape(Uri));
            xml.AppendFormat("<oslc_cm:title>{0}</oslc_cm:title>", SecurityElement.Escape(Title));
            xml.AppendFormat("<calm:tracksChanges oslc_cm:collref=\"{0}\"><oslc_cm:Collection oslc_cm:totalCount=\"{1}\">", SecurityElement.Escape(CollectionUri), BackLinks.Count);
            foreach (RepoBackLink link in BackLinks) {
                xml.AppendFormat("<calm:tracksChanges rdf:resource=\"{0}\" oslc_cm:label=\"{1}\"/>", SecurityElement.Escape(link.Resource), SecurityElement.Escape(link.Label));
            }
            xml.Append("</oslc_cm:Collection></calm:tracksChanges></oslc_cm:ChangeRequest>");
            return xml.ToString();
        }

        /// <summary>Takes the tracked change sets of a document written to the collection: every calm:tracksChanges with a resource.</summary>
        public void PutBackLinks(string body) {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(body);
            BackLinks = document.GetElementsByTagName("tracksChanges", CALM).OfType<XmlElement>()
                .Where(e => e.HasAttribute("resource", RDF))
                .Select(e => new RepoBackLink { Resource = e.GetAttribute("resource", RDF), Label = e.GetAttribute("label", OSLC_CM) })
                .ToList();
        }
    }

    public class RepoBackLink {
        public string Resource;
        public string Label;
    }

    /// <summary>The repository's generic web content service: the change request documents by URI, directly or through its proxy ("proxy?uri=").</summary>
    public class RepositoryWebContentService {
        private readonly RepositoryStandIn server;
        private string accept = "*/*";

        public RepositoryWebContentService(RepositoryStandIn server) {
            this.server = server;
        }

        public void setAcceptHeader(string accept) {
            this.accept = accept;
        }

        public byte[] getContent(string uri) {
            lock (server) {
                RepoChangeRequest changeRequest = Resolve(uri);
                if (!accept.Contains("xml") && !accept.Contains("*/*")) {
                    throw new TeamRepositoryException(String.Format("406 Not Acceptable: {0} is not given as {1}.", uri, accept));
                }
                return Encoding.UTF8.GetBytes(changeRequest.ToXml());
            }
        }

        public void putContent(string uri, string body) {
            lock (server) {
                RepoChangeRequest changeRequest = Resolve(uri);
                if (!String.Equals(Target(uri)[0], changeRequest.CollectionUri, StringComparison.OrdinalIgnoreCase)) {
                    throw new TeamRepositoryException(String.Format("405 Method Not Allowed: {0} cannot be written.", uri));
                }
                changeRequest.PutBackLinks(body);
            }
        }

        /// <summary>The URI asked for (the proxy's target, decoded) and its query.</summary>
        private string[] Target(string uri) {
            int query = uri.IndexOf('?');
            string path = query < 0 ? uri : uri.Substring(0, query);
            string rest = query < 0 ? String.Empty : uri.Substring(query + 1);
            if (path.EndsWith("proxy", StringComparison.Ordinal) && rest.StartsWith("uri=", StringComparison.Ordinal)) {
                int and = rest.IndexOf('&');
                return and < 0 ? new[] { WebUtility.UrlDecode(rest.Substring(4)), String.Empty } : new[] { WebUtility.UrlDecode(rest.Substring(4, and - 4)), rest.Substring(and + 1) };
            }
            return new[] { path, rest };
        }

        /// <summary>The change request (or its collection) a URI names; fails as the provider does when it asks for a login first.</summary>
        private RepoChangeRequest Resolve(string uri) {
            string[] target = Target(uri);
            string provider = server.OAuthProviders.Keys.FirstOrDefault(p => target[0].StartsWith(p, StringComparison.OrdinalIgnoreCase));
            if (provider != null && !target[1].Split('&').Contains("oauth_token=" + server.OAuthProviders[provider])) {
                var response = new OSLCHttpResponse();
                response.Headers.Add("X-jazz-web-oauth-url", String.Format("{0}/oauth-authorize?oauth_token={1}&oauth_provider={2}",
                    provider.TrimEnd('/'), server.OAuthProviders[provider], System.Uri.EscapeDataString(provider)));
                throw new OSLCTeamRepositoryException(String.Format("401 Unauthorized: {0} asks for a login.", provider), response);
            }
            RepoChangeRequest changeRequest = server.ChangeRequests.FirstOrDefault(c =>
                String.Equals(c.Uri, target[0], StringComparison.OrdinalIgnoreCase) || String.Equals(c.CollectionUri, target[0], StringComparison.OrdinalIgnoreCase));
            if (changeRequest == null) {
                throw new TeamRepositoryException(String.Format("404 Not Found: {0}", target[0]));
            }
            return changeRequest;
        }
    }
}
