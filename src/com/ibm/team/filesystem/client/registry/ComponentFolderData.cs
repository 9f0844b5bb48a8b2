/*
 * Caches the components owned by either a project area or a contributor in one repository,
 * fetching them through the shared SCM client on first request or on an explicit refresh. The
 * constructor that was used fixes the ownership kind. Add, remove and contains keep the cached
 * list in step between fetches and match components by item id.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.repository.common;
using com.ibm.team.scm.client;
using com.ibm.team.scm.common;
using com.ibm.team.process.common;
using com.ibm.team.repository;
using com.ibm.team.repository.client;
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.filesystem.client.registry
{
    public class ComponentFolderData
    {
        String OwnerId { get; set; }
        ProjectAreaWorkingCopy OwnerProjectArea { get; set; }
        Contributor OwnerContributor { get; set; }
        ITeamRepository Repository { get; set; }
        /// <summary>
        /// This flag is set only by the constructors and selects which SCM query FetchComponents
        /// uses.
        /// </summary>
        bool contributorOwned = false;
        /// <summary>
        /// Becomes true after the first fetch that completes; GetComponents(monitor) checks it to
        /// avoid fetching again.
        /// </summary>
        bool fetchedOnce = false;

        List<ComponentWorkingCopy> components = new List<ComponentWorkingCopy>();

        internal ComponentFolderData(ITeamRepository repository, ProjectAreaWorkingCopy projectArea)
        {
            Repository = repository;
            OwnerProjectArea = projectArea;
            contributorOwned = false;
        }

        internal ComponentFolderData(ITeamRepository repository, Contributor contributor)
        {
            Repository = repository;
            OwnerContributor = contributor;
            contributorOwned = true;
        }

        public List<ComponentWorkingCopy> FetchComponents(IProgressMonitor monitor)
        {
            // The list is cleared before the query runs, so a failing query leaves it empty while
            // fetchedOnce keeps its earlier value.
            components.Clear();
            if (contributorOwned)
            {
                // A contributor-owned folder created with a null contributor resolves the
                // currently logged-in contributor on its first fetch and keeps it.
                if (OwnerContributor == null)
                {
                    OwnerContributor = TeamPlatform.GetTeamRepositoryClient().GetCurrentLoggedInContributor(Repository);
                }
                components.AddRange(ScmClient.DefaultInstance.GetComponentsForContributor(Repository, OwnerContributor, monitor));
            }
            else
            {
                components.AddRange(ScmClient.DefaultInstance.GetComponentsForProjectArea(Repository, OwnerProjectArea, monitor));
            }
            fetchedOnce = true;
            // Returns the internal list itself, so callers see later changes and can also modify
            // the cache.
            return components;
        }

        public List<ComponentWorkingCopy> GetComponents(IProgressMonitor monitor)
        {
            if (fetchedOnce == true)
                return components;
            return FetchComponents(monitor);
        }

        public List<ComponentWorkingCopy> GetComponents(bool refreshFlag, IProgressMonitor monitor)
        {
            // Without refresh this returns the cache as it is, which may be empty if it has never
            // been fetched.
            if (!refreshFlag)
                return components;
            return FetchComponents(monitor);
        }

        public void AddComponent(ComponentWorkingCopy component)
        {
            // There is no duplicate check, so adding a component already present by item id leaves
            // two entries.
            components.Add(component);
        }

        public void RemoveComponent(ComponentWorkingCopy component)
        {
            // Removes only the first entry with the same item id; the same object is not required,
            // and an id that is not present is ignored.
            ComponentWorkingCopy toRemove = null;
            foreach (ComponentWorkingCopy c in components)
            {
                // The component argument must not be null, because ItemId.Equals is called on it.
                if (component.ItemId.Equals(c.ItemId))
                {
                    toRemove = c;
                    break;
                }
            }
            if (toRemove != null)
            {
                components.Remove(toRemove);
            }
        }

        internal bool Contains(ComponentWorkingCopy component)
        {
            foreach (ComponentWorkingCopy c in components)
            {
                if (component.ItemId.Equals(c.ItemId))
                    return true;

            }
            return false;
        }
    }
}
