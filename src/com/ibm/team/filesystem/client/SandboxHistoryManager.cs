/*
 * Keeps a most-recently-used list of sandboxes in memory, backed by the shared
 * SandboxHistoryPersistenceManager store, and groups it by how many calendar days ago each sandbox
 * was used. The single instance loads the stored history when it is first built and subscribes to
 * FilesystemEventMediator events so that tracked-workspace and filter data reach the store.
 * AddHistoryEntry puts new or renamed sandboxes at the front, trims the list to 50 entries and
 * writes each entry to the store. GetMapOnDays buckets the list under keys 0 to 5, moves the
 * current sandbox into today's bucket and sets MRUSandbox; RemoveHistoryEntry reruns it to decide
 * whether a day group became empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.common.events;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client
{
    /// <summary>
    /// This is a singleton class to manage the MRU sandboxes 
    /// </summary>
    public class SandboxHistoryManager
    {
        /// <summary>
        /// Held newest first: new entries are inserted at index 0, and entries past the size limit
        /// are trimmed from the end.
        /// </summary>
        private List<SandboxWorkingCopy> historyItems; 
        /// <summary>
        /// Only serializes creation of instance in DefaultInstance; it does not guard the history
        /// list.
        /// </summary>
        private static object lockInstance = new Object();
        private static SandboxHistoryManager instance = null;
        /// <summary>
        /// All reads and writes of stored history, tracked workspaces and filter data go through
        /// this shared store; the in-memory list is only seeded from it.
        /// </summary>
        SandboxHistoryPersistenceManager persistenceManager = SandboxHistoryPersistenceManager.DefaultInstance;

        /// <summary>
        /// Only GetMapOnDays assigns this, so it stays null until that method runs, and it keeps
        /// its old value when the history is empty.
        /// </summary>
        public SandboxWorkingCopy MRUSandbox { get; private set; }
        //max size for storing the sandbox previous history
        int MAX_ENTRY = 50;
        /// <summary>
        /// Held around the list inserts and trims in AddHistoryEntry; the other methods read and
        /// change historyItems without taking it.
        /// </summary>
        private readonly object lockHistory = new Object();
        /// <summary>
        /// Create an instance of the Sandbox history manager
        /// </summary>
        private SandboxHistoryManager()
        {
            historyItems = new List<SandboxWorkingCopy>();
            // The list starts as whatever the store returns, replacing the empty list made just
            // above.
            historyItems = persistenceManager.GetSandboxHistory();
            //start listening track workspace calls since this is in client.
            FilesystemEventMediator.DefaultInstance.TrackWorkspace += AddTrackedWorkspaceToSandbox;
            FilesystemEventMediator.DefaultInstance.DoNotTrackWorkspace += RemoveTrackedWorkspaceToSandbox;
            FilesystemEventMediator.DefaultInstance.StoreFilterData += AddFilterDataToSandbox;
        }

        public static SandboxHistoryManager DefaultInstance
        {
            //public get method.
            get
            {
                // The null check and the creation both sit inside the lock, so two threads asking
                // at once still get one instance and one set of event subscriptions.
                lock (lockInstance)
                {
                    if (instance == null)
                    {
                        instance = new SandboxHistoryManager();
                    }
                }

                return instance;
            }
        }
        /// <summary>
        /// Raised when all history entries of a day group have been removed
        /// </summary>
        public event EventHandler<EventArgs> AllSandboxHistoryNodesRemovedForAGroup;

        /// <summary>
        /// Fires the AllSandboxHistoryNodesRemovedForAGroup event
        /// </summary>
        public void OnAllSandboxHistoryNodesRemovedForAGroup()
        {
            // Does nothing when no handler is subscribed.
            if (AllSandboxHistoryNodesRemovedForAGroup != null)
            {
                AllSandboxHistoryNodesRemovedForAGroup(this, new EventArgs());
            }
        }

        /// <summary>
        /// Add filter data to sandbox persistence store
        /// </summary>
        /// <param name="sender">Originating object</param>
        /// <param name="e">Filter data for the sandbox</param>
        public void AddFilterDataToSandbox(object sender, SandboxWorkspaceActivityEventArgs e)
        {
            // A null argument is ignored; otherwise the payload goes to the store unchanged. The
            // two tracked-workspace handlers below follow the same rule.
            if (e != null)
                persistenceManager.AddFilterDataToSandbox(e.filterData);
        }
        /// <summary>
        /// Add tracked workspace to sandbox persistence store
        /// </summary>
        /// <param name="sender">Originating object</param>
        /// <param name="e">SandboxWorkspace and TrackedWorkspace</param>
        public void AddTrackedWorkspaceToSandbox(object sender, SandboxWorkspaceActivityEventArgs e)
        {
            if (e != null)
                persistenceManager.AddTrackedWorkspaceToSandbox(e.trackedWorkspace);
        }

        /// <summary>
        /// Remove tracked workspace from sandbox persistence store
        /// </summary>
        /// <param name="sender">Originating object</param>
        /// <param name="e">SandboxWorkspace and TrackedWorkspace</param>
        public void RemoveTrackedWorkspaceToSandbox(object sender, SandboxWorkspaceActivityEventArgs e)
        {
            if (e != null)
                persistenceManager.RemoveTrackedWorkspaceFromSandbox(e.trackedWorkspace);
        }

        /// <summary>
        /// Get all tracked workspace for a sandbox
        /// </summary>
        /// <param name="sandbox"></param>
        /// <returns></returns>
        public List<TrackedWorkspaceData> GetAllTrackedWorkspacesForSandbox(string sandbox)
        {
            // Answered from the store alone; the in-memory history is not consulted.
            return persistenceManager.GetAllTrackedWorkspacesForSandbox(sandbox);
        }

        /// <summary>
        /// Get tracked workspace for a sandbox and a repository
        /// </summary>
        /// <param name="sandbox"></param>
        /// <param name="repositorUri"></param>
        /// <returns></returns>
        public List<TrackedWorkspaceData> GetTrackedRepositoryWorkspacesForSandbox(string sandbox, string repositorUri)
        {
            return persistenceManager.GetTrackedRepositoryWorkspacesForSandbox(sandbox, repositorUri);
        }

        public FilterStorageData GetFilterDataForSandbox(string sandbox)
        {
            return persistenceManager.GetFilterDataForSandbox(sandbox);
        }

        /// <summary>
        /// Add sandbox to the shared preference store
        /// </summary>
        /// <param name="sandbox">sandbox to be added</param>
        public void AddHistoryEntry(SandboxWorkingCopy sandbox)
        {
            // Any exception is traced and swallowed, so the caller gets no signal that the entry
            // was not added or stored.
            try
            {
                //Added the sandbox to the list of sandboxes
                if (!DoesItemExist(historyItems, sandbox))
                {
                    // New entry: no existing display name matched case-insensitively, so it goes
                    // to the front as the newest.
                    lock (lockHistory)
                    {
                        RTCTrace.Msg(TraceLevel.Warning, "Adding new sandbox " + sandbox);
                        historyItems.Insert(0, sandbox);
                        // Example: with 50 entries, adding one gives 51; totalCount is 50, the
                        // loop collects only index 50, and that oldest entry is removed from the
                        // list and the store, leaving 50.
                        if (historyItems.Count > MAX_ENTRY)
                        {
                            int totalCount = historyItems.Count - 1;
                            //start removing the sandbox from the end of the history

                            List<SandboxWorkingCopy> sandboxForRemoval = new List<SandboxWorkingCopy>();

                            // Stale entries are gathered first and removed in a second pass, so
                            // the indexes being read do not shift while the loop runs.
                            for (int i = totalCount; i >= MAX_ENTRY; i--)
                            {
                                SandboxWorkingCopy staleSanbox = historyItems[i];
                                sandboxForRemoval.Add(staleSanbox);
                            }

                            for (int i = 0; i < sandboxForRemoval.Count; i++)
                            {
                                SandboxWorkingCopy staleSanbox = sandboxForRemoval[i];
                                RTCTrace.Msg(TraceLevel.Info, "Removing item " + sandboxForRemoval[i].DisplayName);
                                historyItems.Remove(staleSanbox);
                                //Remove from the persistence store
                                persistenceManager.RemoveSandboxHistoryEntry(staleSanbox);
                            }
                        }
                    }
                }
                else
                {
                    // Existing entry: it moves to the front only when the front entry's display
                    // name differs; if the front already matches, the order stays and only the
                    // store write below happens.
                    lock (lockHistory)
                    {
                        //in case the sandbox name changes
                        if (historyItems[0] != null && !com.ibm.team.foundation.core.io.ResilientPath.Equals(sandbox.DisplayName, historyItems[0].DisplayName))
                        {
                            // The old copy leaves the list without touching the store, since the
                            // sandbox is stored again after this block. This call also reruns
                            // GetMapOnDays, which can change MRUSandbox and raise the
                            // group-removed event.
                            RemoveHistoryEntry(sandbox, false);

                            RTCTrace.Msg(TraceLevel.Warning, "Inserting sandbox " + historyItems[0].DisplayName + " will add " + sandbox);

                            historyItems.Insert(0, sandbox);
                        }
                        else if (historyItems[0] == null)
                        {
                            RTCTrace.Msg(TraceLevel.Warning, "Adding sandbox " + sandbox);

                            // A null front entry leads to appending at the end rather than
                            // inserting at the front.
                            historyItems.Add(sandbox);
                        }
                    }
                }
                //Add to sandbox preference store. 
                persistenceManager.StoreSandboxHistoryEntry(sandbox);
            }
            catch (Exception e)
            {
                RTCTrace.Msg(TraceLevel.Error, "SandboxHistoryManager:AddHistoryEntry Error adding history entries" + e.Message);
            }
        }

        /// <summary>
        /// Partition the history into groups by the days since last use
        /// Maintain a reference to the MRU sandbox seen so far
        /// At most 6 day groups are returned
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<SandboxWorkingCopy>> GetMapOnDays()
        {
            // Keys 0 to 4 are calendar days since last use; key 5 gathers everything else,
            // including 5 or more days and any negative count from a stamp later than now. Only
            // non-empty buckets become keys.
            Dictionary<int, List<SandboxWorkingCopy>> historyMap = new Dictionary<int,List<SandboxWorkingCopy>>();
            
            List<SandboxWorkingCopy> dayZero = new List<SandboxWorkingCopy>();
            List<SandboxWorkingCopy> dayOne = new List<SandboxWorkingCopy>();

            List<SandboxWorkingCopy> dayTwo = new List<SandboxWorkingCopy>();
            List<SandboxWorkingCopy> dayThree = new List<SandboxWorkingCopy>();
            List<SandboxWorkingCopy> dayFour = new List<SandboxWorkingCopy>();
            List<SandboxWorkingCopy> dayFive = new List<SandboxWorkingCopy>();

            // Order inside each bucket follows historyItems, so within a bucket the entry nearest
            // the front comes first.
            foreach (SandboxWorkingCopy item in historyItems)
            {
                // LastUsedTime must hold a DateTime.ToBinary value written as a decimal string, as
                // AddAtTopOfDayZero stores it; a value long.Parse rejects throws out of this
                // method.
                int dayNumber = GetAccessedDaysNumber(item.LastUsedTime);
                /**
                 * Partition the sandbox's based on the days when they were accessed
                 */
                switch (dayNumber)
                {
                    // A current sandbox already in day 0 is appended in list order, not moved to
                    // the top.
                    case 0:
                        dayZero.Add(item);
                        break;

                    case 1:
                        // The sandbox that FilesystemClient reports as current is never left in an
                        // older bucket: it is restamped as used now, put first in today's list,
                        // and the store is updated and saved. Example: a current sandbox last used
                        // 3 days ago lands at dayZero[0] and becomes MRUSandbox.
                        if(IsCurrentSandbox(item))
                        {
                            AddAtTopOfDayZero(item, dayZero);                            
                        }
                        else
                        {
                            dayOne.Add(item);
                        }

                        break;

                    case 2:

                        if (IsCurrentSandbox(item))
                        {
                            AddAtTopOfDayZero(item, dayZero);
                        }
                        else
                        {
                            dayTwo.Add(item);
                        }
                        break;

                    case 3:
                        if (IsCurrentSandbox(item))
                        {
                            AddAtTopOfDayZero(item, dayZero);
                        }
                        else
                        {
                            dayThree.Add(item);
                        }
                        break;

                    case 4:
                        if (IsCurrentSandbox(item))
                        {
                            AddAtTopOfDayZero(item, dayZero);
                        }
                        else
                        {
                            dayFour.Add(item);
                        }
                        break;

                    // Covers counts of 5 or more and negative counts.
                    default:
                        if (IsCurrentSandbox(item))
                        {
                            AddAtTopOfDayZero(item, dayZero);
                        }
                        else
                        {
                            dayFive.Add(item);
                        }
                        break;
                }
            }

            // MRUSandbox becomes the first entry of the lowest non-empty bucket. Example: buckets
            // 0 and 1 empty and bucket 2 holding A then B gives MRUSandbox A.
            bool mruSet = false; 
            if (dayZero.Count > 0)
            {
                historyMap.Add(0, dayZero);
                MRUSandbox = dayZero[0];
                mruSet = true; 
            }
            if (dayOne.Count > 0)
            {
                historyMap.Add(1, dayOne);
                if (!mruSet)
                {
                    MRUSandbox = dayOne[0];
                    mruSet = true;
                }
            }
            if (dayTwo.Count > 0)
            {
                historyMap.Add(2, dayTwo);
                if (!mruSet)
                {
                    MRUSandbox = dayTwo[0];
                    mruSet = true;
                }
            }
            if (dayThree.Count > 0)
            {
                historyMap.Add(3, dayThree);
                if (!mruSet)
                {
                    MRUSandbox = dayThree[0];
                    mruSet = true;
                }
            }
            if (dayFour.Count > 0)
            {
                historyMap.Add(4, dayFour);
                if (!mruSet)
                {
                    MRUSandbox = dayFour[0];
                    mruSet = true;
                }
            }
            if (dayFive.Count > 0)
            {
                historyMap.Add(5, dayFive);
                if (!mruSet)
                {
                    MRUSandbox = dayFive[0];
                }
            }

            return historyMap;
        }

        private void AddAtTopOfDayZero(SandboxWorkingCopy item, List<SandboxWorkingCopy> todayList)
        {
            // Runs while historyItems is being enumerated, so it changes only the item, not the
            // list. The stored entry is removed before the timestamp changes and stored again
            // after, then Save is called at once.
            persistenceManager.RemoveSandboxHistoryEntry(item);
            // Same ToBinary-as-string form that GetAccessedDaysNumber parses.
            item.LastUsedTime = DateTime.UtcNow.ToBinary().ToString();
            todayList.Insert(0, item);
            persistenceManager.StoreSandboxHistoryEntry(item);
            persistenceManager.Save();
        }

        private bool IsCurrentSandbox(SandboxWorkingCopy item)
        {
            {
                string currentSandbox = FilesystemClient.DefaultInstance.CurrentSandbox;
                // A null or empty current sandbox never matches; otherwise names are compared with
                // ResilientPath.Equals rather than the ordinal case-insensitive match used by the
                // lookups in this class.
                if (!String.IsNullOrEmpty(currentSandbox) && com.ibm.team.foundation.core.io.ResilientPath.Equals(currentSandbox, item.DisplayName))
                {
                    return true;
                }
                return false;
            }
        }
        public void RemoveHistoryEntry(SandboxWorkingCopy sandbox)
        {
            // Removes the entry from both the list and the store.
            RemoveHistoryEntry(sandbox, true);
        }

        /// <summary>
        /// With persist false the stored entry is left alone; AddHistoryEntry uses this when it is
        /// about to store the same sandbox again.
        /// </summary>
        public void RemoveHistoryEntry(SandboxWorkingCopy sandbox, bool persist)
        {
            //Null guard
            if (sandbox == null)
            {
                return;
            }
            int totalCount = historyItems.Count;
            SandboxWorkingCopy staleSandbox = null;
            // Only the first entry whose display name matches case-insensitively is removed; with
            // no match nothing happens, the store is untouched and no event fires.
            for (int i = 0; i < totalCount; i++)
            {
                SandboxWorkingCopy sandboxItem = historyItems[i];

                if (String.Equals(sandboxItem.DisplayName, sandbox.DisplayName, StringComparison.OrdinalIgnoreCase))
                {
                    staleSandbox = sandboxItem;
                    break;
                }
            }
            if (staleSandbox != null)
            {
                historyItems.Remove(staleSandbox);
                // Example: if the removed entry was the only one used 2 days ago, the rebuilt map
                // has no key 2 and the group-removed event is raised.
                int dayStamp = GetAccessedDaysNumber(staleSandbox.LastUsedTime);
                // Rebuilding also refreshes MRUSandbox and may restamp the current sandbox in the
                // store.
                Dictionary<int, List<SandboxWorkingCopy>> map = GetMapOnDays();
                if (!map.ContainsKey(dayStamp))
                {
                    OnAllSandboxHistoryNodesRemovedForAGroup();
                }
                if (persist)
                {
                    // The store removal uses the caller's object, not the matched list entry.
                    persistenceManager.RemoveSandboxHistoryEntry(sandbox);
                }
            }
        }

        /// <summary>
        /// Check if sandbox exists
        /// </summary>
        /// <param name="list">list of sandboxes</param>
        /// <param name="sandbox">sandbox to be checked</param>
        /// <returns></returns>
        private static bool DoesItemExist(List<SandboxWorkingCopy> list, SandboxWorkingCopy sandbox)
        {
            // Entries with a null or empty display name never match; the others compare ordinal
            // and case-insensitive, so names that differ only in case count as the same sandbox.
            if (list.Exists(sandboxWC =>
                                {
                                if (String.IsNullOrEmpty(sandboxWC.DisplayName))
                                    {
                                    return false;
                                    }
                                if (String.Equals(sandboxWC.DisplayName, sandbox.DisplayName, StringComparison.OrdinalIgnoreCase))
                                    {
                                    return true;
                                    }
                                return false;
                                }))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Get the days the sandbox has been accessed
        /// </summary>
        /// <param name="dayStamp"></param>
        /// <returns></returns>
        private int GetAccessedDaysNumber(string dayStamp)
        {
            // Counts calendar days, not elapsed 24-hour periods: 23:59 yesterday to 00:01 today
            // gives 1.
            DateTime lastUsedTime = DateTime.FromBinary(long.Parse(dayStamp));

            int numberOfDays = -1; 

            // Same year: today day 62, last used day 59 gives 3. Across a year boundary the date
            // difference is used instead: last used 30 December, today 2 January gives 3.
            if (DateTime.UtcNow.Year == lastUsedTime.Year)
            {
                numberOfDays = DateTime.UtcNow.DayOfYear - lastUsedTime.DayOfYear;
            }
            else
            {
                //The year has progressed 
                numberOfDays = (DateTime.UtcNow.Date - lastUsedTime.Date).Days;
            }
            return numberOfDays; 
        }  
  }
}
