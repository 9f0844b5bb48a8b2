/*
 * Reads and edits change requests held by another OSLC server, adding or removing links that point
 * back to SCM change sets, through a repository's generic REST content interface. GetData fetches
 * directly, then through the repository's proxy endpoint, and throws OslcLoginFailedException when
 * the server reports an OAuth login URL. GetUrltoPut loads the change request and finds its
 * tracked-changes collection URL; TryAddBackLink and TryRemoveBackLink rebuild or edit that
 * collection and send it back through PutData, which also falls back to the proxy. GetOAuthTokens
 * turns a redirect URI into a suffix that these calls accept.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;

using com.ibm.team.repository;
using com.ibm.team.repository.client;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service.rest;
using com.ibm.team.repository.service.rest.internalimpl;
using com.ibm.team.scm.client;
using com.ibm.team.scm.common;
using com.ibm.team.scm.rest.dto;
using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.foundation.core.operationrunner;
using System.Windows;
using System.Web;
using System.Text;

namespace com.ibm.team.filesystem.client
{
    public class ChangeRequestUtils
    {
        private const string CS_URI_FRG = "resource/itemOid/com.ibm.team.scm.ChangeSet/{1}";
        private const string CS_URI1 = "{0}resource/itemOid/com.ibm.team.scm.ChangeSet/{1}";
        private const string CS_URI2 = "{0}/resource/itemOid/com.ibm.team.scm.ChangeSet/{1}";
        private static DependencyObject control;

        /// <summary>
        /// Keeps only oauth_token, request_token_secret and oauth_provider, in that fixed order,
        /// plus the cookie as oauth_consumer_key, each led by '&amp;'. For
        /// "u?oauth_provider=p&amp;oauth_token=a&amp;z=1" with cookie "k" the result is
        /// "&amp;oauth_token=a&amp;oauth_provider=p&amp;oauth_consumer_key=k"; with nothing found
        /// and no cookie it is empty.
        /// </summary>
        public static string GetOAuthTokens(string responseUri, string cookie)
        {
            // Decoding comes before splitting, so percent-encoded '&' and '=' inside values act as
            // separators.
            responseUri = HttpUtility.UrlDecode(responseUri, Encoding.UTF8);
            if (responseUri.Contains("?"))
            {
                responseUri = responseUri.Substring(responseUri.IndexOf('?') + 1);
            }

            string[] tokens = responseUri.Split('&');
            Dictionary<string, string> oauthDictionary = new Dictionary<string, string>();
            foreach (string token in tokens)
            {
                // A token without '=' makes pairs[1] throw and is skipped; a repeated key throws
                // on Add, so its first value wins; a value is cut at any further '='.
                string[] pairs = token.Split('=');
                try
                {
                    oauthDictionary.Add(pairs[0], pairs[1]);
                }
                catch (Exception)
                {
                    //do not care
                }
            }
            StringBuilder sb = new StringBuilder();
            if (oauthDictionary.ContainsKey("oauth_token"))
            {
                sb.Append(string.Format(@"&{0}={1}",
                    "oauth_token", oauthDictionary["oauth_token"]));
            }
            if (oauthDictionary.ContainsKey("request_token_secret"))
            {
                sb.Append(string.Format(@"&{0}={1}",
                    "request_token_secret", oauthDictionary["request_token_secret"]));
            }
            if (oauthDictionary.ContainsKey("oauth_provider"))
            {
                sb.Append(string.Format(@"&{0}={1}",
                    "oauth_provider", oauthDictionary["oauth_provider"]));
            }
            if(!string.IsNullOrEmpty(cookie))
            {
                sb.Append(string.Format(@"&{0}={1}",
                    "oauth_consumer_key", cookie));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins with exactly one slash when repoURL has at most one trailing slash: "B" and "B/"
        /// with id "X" both give "B/resource/itemOid/com.ibm.team.scm.ChangeSet/X".
        /// </summary>
        private static string GetChangeSetUri(string repoURL, string ChangeSetId)
        {
            string changeSetUri;
            if (repoURL.EndsWith("/"))
            {
                changeSetUri = string.Format(CS_URI1, repoURL, ChangeSetId);
            }
            else
            {
                changeSetUri = string.Format(CS_URI2, repoURL, ChangeSetId);
            }
            return changeSetUri;
        }

        private static byte[] GetData(string consumerRepo, string providerArtifact, string suffix)
        {
            // Asks for the OSLC CM change request XML media type.
            return GetData(consumerRepo, providerArtifact, suffix, "application/x-oslc-cm-change-request+xml");
        }

        public static byte[] GetData(string consumerRepo, string providerArtifact, string suffix, string accept)
        {
            string loginUrl = string.Empty;

            ServiceInterfaceManager serviceManager = RepositoryRestServiceProxy.DefaultInstance.GetServiceInterfaceManagerForRepository(
                TeamPlatform.GetTeamRepositoryClient().GetTeamRepository(consumerRepo));
            IGenericWebService contentInterface = serviceManager.GetGenericContentInterface();

            // Set once before both attempts, so the direct and the proxy request send the same
            // Accept header.
            contentInterface.setAcceptHeader(accept);

            // Turns the '&'-led form from GetOAuthTokens into a query: "&a=1&b=2" becomes
            // "?a=1&b=2", appended to the artifact URL as is.
            if (!String.IsNullOrEmpty(suffix))
            {
                suffix = suffix.TrimStart('&');
                suffix = '?' + suffix;
            }

            //First try with RestServiceProxy that understands OAuth
            try
            {
                return contentInterface.getContent(providerArtifact + suffix);
            }
            catch (OSLCTeamRepositoryException re)
            {
                // A login URL header means authentication is needed, and the proxy attempt is
                // skipped; any other failure leaves loginUrl empty so the proxy is tried.
                loginUrl = re.httpResponse.Headers.Get("X-jazz-web-oauth-url");
            }
            catch (Exception)
            {
            }

            //Didn't work...Now try the auto proxy
            if (string.IsNullOrEmpty(loginUrl))
            {
                try
                {
                    // The proxy URL already has a query, so "?a=1" turns back into "&a=1", giving
                    // ".../proxy?uri=<encoded artifact>&a=1"; encoding the artifact keeps its own
                    // query inside the uri parameter.
                    if (!String.IsNullOrEmpty(suffix))
                    {
                        suffix = suffix.TrimStart('?');
                        suffix = '&' + suffix;
                    }
                    // Only OSLCTeamRepositoryException is caught here; other errors from the proxy
                    // reach the caller.
                    return contentInterface.getContent(consumerRepo.TrimEnd('/') + "/proxy?uri=" + HttpUtility.UrlEncode(providerArtifact) + suffix);
                }
                catch (OSLCTeamRepositoryException re)
                {
                    loginUrl = re.httpResponse.Headers.Get("X-jazz-web-oauth-url");
                }
            }

            //Still not? OK, if it demands authentication, report the login URL.
            if (!string.IsNullOrEmpty(loginUrl))
            {
                throw new OslcLoginFailedException(loginUrl, consumerRepo, providerArtifact);
            }

            // normal use case only.
            return new byte[0];
        }

        /// <summary>
        /// Tries a direct PUT first; on any failure it logs the error and retries through the
        /// proxy, and a failure of that retry propagates to the caller.
        /// </summary>
        private static void PutData(string consumerRepo, string providerArtifact, string body, string suffix)
        {
            ServiceInterfaceManager serviceManager = RepositoryRestServiceProxy.DefaultInstance.GetServiceInterfaceManagerForRepository(
                TeamPlatform.GetTeamRepositoryClient().GetTeamRepository(consumerRepo));
            IGenericWebService contentInterface = serviceManager.GetGenericContentInterface();

            contentInterface.setAcceptHeader("application/x-oslc-cm-change-request+xml");

            if (!String.IsNullOrEmpty(suffix))
            {
                suffix = suffix.TrimStart('&');
                suffix = '?' + suffix;
            }

            try
            {
                contentInterface.putContent(providerArtifact + suffix, body);
            }
            catch (Exception ex)
            {
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Error, ex);
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Error, "failed to create back link");
				//Possible that you didn't authenticate by login with CLM, but you are authenticated via OAuth
                if (!String.IsNullOrEmpty(suffix))
                {
                    suffix = suffix.TrimStart('?');
                    suffix = '&' + suffix;
                }
                contentInterface.putContent(consumerRepo.TrimEnd('/') + "/proxy?uri=" + HttpUtility.UrlEncode(providerArtifact) + suffix, body);
            }
        }
        /// <summary>
        /// Try to add back link to change request corresponding to the
        /// OSLC creation URL for a change request.
        /// </summary>
        public static void TryAddBackLink(string consumerRepo, string oslcLink, string changeSetUri, string changeSetComment)
        {
            XmlDocument serviceDoc;
            String urlToPut = GetUrltoPut(consumerRepo, oslcLink, String.Empty, out serviceDoc);

            //Make sure the URL to create ChangeSet link is found, before you proceed
            if (String.IsNullOrEmpty(urlToPut))
            {
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Error, string.Format("Failed adding change request - {0}", oslcLink));
                return;
            }

            // Copies the contents of every oslc_cm:Collection element in the fetched document, so
            // entries already present are sent again with the new one.
            XmlNodeList csElems = serviceDoc.GetElementsByTagName("oslc_cm:Collection");
            string newStuff = string.Empty;
            for (int i = 0; csElems != null && i < csElems.Count; i++)
            {
                XmlElement elem = csElems[i] as XmlElement;
                newStuff += elem.InnerXml;
            }
            // Declares the oslc_cm, calm and rdf prefixes used by the copied entries and the new
            // link; totalCount is the fixed text "0".
            string preAmble = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><oslc_cm:Collection xmlns:oslc_cm=\"http://open-services.net/xmlns/cm/1.0/\" oslc_cm:totalCount=\"0\" xmlns:calm=\"http://jazz.net/xmlns/prod/jazz/calm/1.0/\" xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" >";

            string epiloge = "</oslc_cm:Collection>";

            string linkBack = "<calm:tracksChanges rdf:resource=\"{0}\" oslc_cm:label=\"{1}\"/>";
            // Escape replaces &, <, >, " and ' with entities so the URI and comment stay inside
            // their attributes, e.g. a comment a "b" becomes a &quot;b&quot;.
            string changeSetElement = string.Format(linkBack, System.Security.SecurityElement.Escape(changeSetUri), System.Security.SecurityElement.Escape(changeSetComment));

            // The whole collection is sent to the collection URL, replacing its content on the
            // server.
            string body = preAmble + newStuff + changeSetElement + epiloge;

            PutData(consumerRepo, urlToPut, body, String.Empty);
        }
        /// <summary>
        /// Try to remove back link from traced change request corresponding to the
        /// OSLC creation URL for a change request.
        /// </summary>
        public static void TryRemoveBackLink(DependencyObject parentControl, string consumerRepo, string oslcLink, string changeSetId)
        {
            TryRemoveBackLink(parentControl, consumerRepo, oslcLink, changeSetId, String.Empty);
        }

        /// <summary>
        /// Try to remove back link from traced change request corresponding to the
        /// OSLC creation URL for a change request.
        /// </summary>
        public static void TryRemoveBackLink(DependencyObject parentControl, string consumerRepo, string oslcLink, string changeSetId, string suffix)
        {
            control = parentControl;

            XmlDocument serviceDoc;
            // The suffix, such as OAuth values from GetOAuthTokens, goes on both the read here and
            // the later write.
            String urlToPut = GetUrltoPut(consumerRepo, oslcLink, suffix, out serviceDoc);

            if (String.IsNullOrEmpty(urlToPut))
            {
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Error, string.Format("Failed removing change request - {0}", oslcLink));
                return;
            }

            // rtc_cm:Reference elements are preferred; calm:tracksChanges is searched only when
            // the document has none.
            XmlNodeList changeSetRefs = serviceDoc.GetElementsByTagName("rtc_cm:Reference");
            if (changeSetRefs.Count == 0)
            {
                changeSetRefs = serviceDoc.GetElementsByTagName("calm:tracksChanges");
            }
            List<XmlElement> elementsToDel = new List<XmlElement>();

            // The node list is live and shrinks as nodes are removed, so walking from the end
            // keeps the indices not yet visited valid.
            for (int i = changeSetRefs.Count - 1; i >= 0; i--)
            {
                XmlElement elem = changeSetRefs[i] as XmlElement;
                string resourceURL = elem.GetAttribute("rdf:resource");
                // GetAttribute yields an empty string when rdf:resource is missing, so such
                // elements are skipped.
                if (resourceURL != null && !string.IsNullOrEmpty(resourceURL))
                {
                    // Substring match against the URI built from consumerRepo, so a resource
                    // written with a different repository base is not matched.
                    string changeSetToMatch = GetChangeSetUri(consumerRepo, changeSetId);
                    if (resourceURL.Contains(changeSetToMatch))
                    {
                        elementsToDel.Add(elem);
                        elem.ParentNode.RemoveChild(elem);
                    }
                }
            }

            // Writes only when at least one link was removed, sending the whole edited document to
            // the collection URL.
            if (elementsToDel != null && elementsToDel.Count > 0)
            {
                PutData(consumerRepo, urlToPut, serviceDoc.InnerXml, suffix);
            }
        }

        private static string GetUrltoPut(string consumerRepo, string providerArtifact, string suffix, out XmlDocument serviceDoc)
        {
            serviceDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            serviceDoc.XmlResolver = null;

            byte[] response = GetData(consumerRepo, providerArtifact, suffix);

            if (response != null && response.Length > 0)
            {
                serviceDoc.Load(new System.IO.MemoryStream(response));
                XmlNodeList serviceProviderNode = serviceDoc.GetElementsByTagName("calm:tracksChanges");
                // Only the first calm:tracksChanges element counts; with none, the indexer gives
                // null and the method returns null.
                XmlElement serviceElem = serviceProviderNode[0] as XmlElement;

                if (serviceElem != null)
                {
                    // Returns an empty string when the element has no collref attribute, which
                    // callers treat like null.
                    return serviceElem.GetAttribute("oslc_cm:collref");
                }
            }
            return null;
        }
    }
}
