using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.operations;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.repository.service;
using com.ibm.team.scm.rich.rest.dto;
using Xunit;

namespace FilesystemClient.Tests
{
    public class ChangeRequestTests : IDisposable
    {
        /// <summary>
        /// The change request URI is built from this base, the OAuth provider is registered under
        /// it, and the login failure URL is expected to start with it.
        /// </summary>
        private const string Provider = "https://provider.example/cm";
        private readonly StandIn s = new StandIn();
        private readonly RepoChangeSet changeSet;
        private readonly RepoChangeRequest changeRequest;

        public ChangeRequestTests()
        {
            FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(s.Sandbox, s.Monitor);
            changeSet = s.Server.CreateChangeSet(s.Workspace, s.Component.ItemId, s.Alice.ItemId, "Fix the readme", true);
            changeRequest = s.Server.AddChangeRequest(Provider + "/1", "The readme is wrong");
        }

        public void Dispose()
        {
            s.Dispose();
        }

        private string ChangeSetUri
        {
            // The change set's item URI in the repository; the change request's back link is
            // expected to point at exactly this string.
            get { return s.Url + "/resource/itemOid/com.ibm.team.scm.ChangeSet/" + changeSet.ItemId; }
        }

        /// <summary>
        /// What AssociateChangeRequestOperation does for one change set and change request (its Run cannot be run on Mono:
        /// it holds a WPF MessageBoxResult): the daemon links only with the back link, so the client adds the back link and forces the link.
        /// </summary>
        private void Associate()
        {
            IFilesystemRestClient restClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(s.Monitor);
            ParmsPostAddChangeRequest parameters = new ParmsPostAddChangeRequest() {
                workspaceId = s.Workspace.ItemId, changeSetId = changeSet.ItemId, repositoryUrl = s.Url,
                targetOslcResourceUri = changeRequest.Uri, targetLabel = changeRequest.Title, force = false
            };
            // The first post has force off: the test requires that no back link is reported as
            // added and that the server stores no link.
            Assert.False(restClient.postAddChangeRequest(parameters, s.Monitor).BackLinkAdded);
            Assert.Empty(s.Server.OslcLinks);
            // Adds the back link from the change request to the change set, labelled with the
            // change set comment, which the first test expects to be "Fix the readme".
            ChangeRequestUtils.TryAddBackLink(s.Url + "/", changeRequest.Uri, ChangeSetUri, changeSet.Comment);
            // The same parameters are posted again with force set, now that the back link exists;
            // the tests then expect exactly one stored link.
            parameters.force = true;
            restClient.postAddChangeRequest(parameters, s.Monitor);
        }

        /// <summary>Removes the link to the change request, given the change set's links as the repository has them.</summary>
        private RemoveChangeRequestOperation Remover()
        {
            // The links are copied from the server at call time, with Label mapped to
            // TargetComment; called before Associate, this list would be empty.
            ScmChangeSetList changeSets = new ScmChangeSetList() {
                ChangeSets = new[] { new ScmChangeSet() {
                    ItemId = changeSet.ItemId,
                    OslcLinks = s.Server.OslcLinks.Where(l => l.ChangeSetId == changeSet.ItemId)
                        .Select(l => new ScmOslcLink() { TargetUri = l.TargetUri, TargetComment = l.Label }).ToArray()
                } }
            };
            // The link to remove is identified by the change request's URI and title.
            List<ScmOslcLink> toRemove = new List<ScmOslcLink>() { new ScmOslcLink() { TargetUri = changeRequest.Uri, TargetComment = changeRequest.Title } };
            return new RemoveChangeRequestOperation(null, changeSets, toRemove, s.Url + "/", "Removing");
        }

        [Fact]
        public void AChangeRequestIsLinkedWithItsBackLinkAndUnlinked()
        {
            Associate();

            RepoOslcLink link = Assert.Single(s.Server.OslcLinks);
            Assert.Equal(changeRequest.Uri, link.TargetUri);
            RepoBackLink backLink = Assert.Single(changeRequest.BackLinks);
            Assert.Equal(ChangeSetUri, backLink.Resource);
            Assert.Equal("Fix the readme", backLink.Label);

            Assert.True(Remover().Run(s.Monitor));
            Assert.Empty(s.Server.OslcLinks);
            Assert.Empty(changeRequest.BackLinks);
        }

        [Fact]
        public void AProviderAskingForALoginStopsTheRemovalUntilItsTokensAreGiven()
        {
            Associate();
            // Registering a token for the provider is what makes the removal below fail with a
            // login request.
            s.Server.OAuthProviders[Provider] = "token-1";
            RemoveChangeRequestOperation remover = Remover();

            // The failure must leave both the link and the back link in place, so the removal
            // makes no partial change.
            OslcLoginFailedException e = Assert.Throws<OslcLoginFailedException>(() => remover.Run(s.Monitor));
            Assert.StartsWith(Provider, e.URL);
            Assert.Single(s.Server.OslcLinks);
            Assert.Single(changeRequest.BackLinks);

            // GetOAuthTokens builds a query string suffix from the failure URL and the consumer
            // key; the expected value gives its shape: token, provider, then consumer key, each
            // starting with '&'.
            remover.Suffix = ChangeRequestUtils.GetOAuthTokens(e.URL, "consumer");
            Assert.Equal("&oauth_token=token-1&oauth_provider=" + Provider + "&oauth_consumer_key=consumer", remover.Suffix);
            // The same operation instance is run again, now with the suffix, and this time it
            // removes both the link and the back link.
            Assert.True(remover.Run(s.Monitor));
            Assert.Empty(s.Server.OslcLinks);
            Assert.Empty(changeRequest.BackLinks);
        }
    }
}
