/*
 * Keeps one shared, in-memory index of locked files built from a LockedResourcesDTO snapshot, and
 * answers lookups by file path, by id triple or by component. Update throws away every index and
 * rebuilds them in order: owner names first, then file names and path-to-key entries from the
 * locked shareables, then user and team lock entries from the stream lock reports. That last step
 * reads the names gathered earlier. Path lookups go from a lowercased path to a key, then to a
 * lock entry, checking user locks before team locks. Until Update has run, every lookup finds
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.locks;
using Path = System.IO.Path;

namespace com.ibm.team.filesystem.client.registry {

    public class LockedResourcesCache {

        /// <summary>
        /// Created eagerly and reached through Instance; the private constructor leaves this as the
        /// only instance.
        /// </summary>
        private static LockedResourcesCache instance = new LockedResourcesCache();

        /// <summary>
        /// One lock entry, built only in ExtractInfoFromStreamLockReportDTO; IsUserLock decides
        /// which dictionary holds it and how GetLockDecoration labels it.
        /// </summary>
        public class LockedResourcesInfo {
            public String FileId { get; set; }
            public String ComponentId { get; set; }
            public String StreamId { get; set; }
            public String ContributorId { get; set; }
            public String FileName { get; set; }
            public String ComponentName { get; set; }
            public String StreamName { get; set; }
            public String ContributorName { get; set; }
            public bool IsUserLock { get; set; }
            public LockedResourcesInfo() { }
        }

        /// <summary>
        /// Value-equal id triple, so AllLockedResourcesKeys holds each triple at most once even
        /// when several paths map to equal keys.
        /// </summary>
        public class LockedResourcesInfoKey {
            public String FileId { get; set; }
            public String ComponentId { get; set; }
            public String StreamId { get; set; }

            public LockedResourcesInfoKey(String fileId, String componentId, String streamId) {
                FileId = fileId;
                ComponentId = componentId;
                StreamId = streamId;
            }

            /// <summary>
            /// Compares all three ids with ordinal string equality; two null ids count as equal.
            /// </summary>
            public override bool Equals(Object obj) {
                LockedResourcesInfoKey other = obj as LockedResourcesInfoKey;
                if (other == null) {
                    return false;
                }
                return string.Equals(other.FileId, FileId)
                    && string.Equals(other.ComponentId, ComponentId)
                    && string.Equals(other.StreamId, StreamId);
            }

            /// <summary>
            /// Null parts hash as 0 and unchecked lets the multiply wrap, so the hash stays
            /// consistent with Equals, e.g. all three null gives (0*31+0)*31+0 = 0.
            /// </summary>
            public override int GetHashCode() {
                unchecked {
                    int hash = FileId == null ? 0 : FileId.GetHashCode();
                    hash = hash * 31 + (ComponentId == null ? 0 : ComponentId.GetHashCode());
                    hash = hash * 31 + (StreamId == null ? 0 : StreamId.GetHashCode());
                    return hash;
                }
            }
        }

        /// <summary>
        /// Counts of distinct file ids per component, filled in by GetLockInfoForComponent.
        /// </summary>
        public class ComponentLockInfo {
            public ComponentLockInfo(int userLockscount, int teamLocksCount) {
                UserLocksCount = userLockscount;
                TeamLocksCount = teamLocksCount;
            }
            public int UserLocksCount { get; set; }
            public int TeamLocksCount { get; set; }
        }

        private LockedResourcesCache() { }

        public static LockedResourcesCache Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// Reports 9 units in total on a full run (1+1+2+2+2+1), but only 7 when the snapshot is
        /// null (1+5+1); the finally block always calls Done, even when a duplicate lock entry
        /// makes Add throw part way through.
        /// </summary>
        public void Update(LockedResourcesDTO newCache, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
            monitor.BeginWork(FilesystemClientResources.LockedResources_UpdateOperationProgress, 9/* TotalWork */);
            monitor.Worked(1);

            try {
                // Stored before the null check, so passing null clears the previous snapshot as
                // well as the indexes.
                this.rawCache = newCache;

                // Fresh collections on each call, so nothing from an earlier snapshot survives,
                // and a null snapshot leaves every lookup empty.
                this.UserLocksDictionary = new Dictionary<String, LockedResourcesInfo>();
                this.TeamLocksDictionary = new Dictionary<String, LockedResourcesInfo>();
                this.FileNameDictionary = new Dictionary<String, String>();
                this.userLocksUnderComponentId2FileIds = new Dictionary<string, HashSet<string>>();
                this.teamLocksUnderComponentId2FileIds = new Dictionary<string, HashSet<string>>();

                this.contributorId2Name = new Dictionary<string, string>();
                this.fullPath2Key = new Dictionary<string, LockedResourcesInfoKey>();
                this.AllLockedResourcesKeys = new HashSet<LockedResourcesInfoKey>();

                if (rawCache == null) {
                    monitor.Worked(5);
                    return;
                }

                // When the same contributor id appears more than once, the first name seen is
                // kept.
                if (rawCache.Owners != null) {
                    foreach (ContributorNameDTO contributorNameDTO in rawCache.Owners) {
                        string name;
                        if (!contributorId2Name.TryGetValue(contributorNameDTO.ContributorItemId, out name)) {
                            name = contributorNameDTO.Name;
                            contributorId2Name[contributorNameDTO.ContributorItemId] = name;
                        }
                    }
                }

                monitor.Worked(1);

                if (rawCache.LockedShareables != null) {
                    foreach (LockedShareableDTO lockedShareableDTO in rawCache.LockedShareables) {
                        // Entries without a LockedShareable get no file name and no path key, so
                        // path lookups for them return null.
                        if (lockedShareableDTO.LockedShareable == null) {
                            continue;
                        }

                        //Folder name or file name.
                        string fileName;
                        // The last path segment becomes the name, e.g. segments ["src","a.cs"]
                        // give "a.cs"; the first name seen for an item id wins.
                        if (!FileNameDictionary.TryGetValue(lockedShareableDTO.VersionableItemId, out fileName)) {
                            fileName = lockedShareableDTO.LockedShareable.RelativePath.Segments[lockedShareableDTO.LockedShareable.RelativePath.Segments.Length - 1];
                            FileNameDictionary[lockedShareableDTO.VersionableItemId] = fileName;
                        }

                        //Prepare for creation of a key.
                        string fullPath = GetNormalizedFullPath(lockedShareableDTO.LockedShareable);
                        LockedResourcesInfoKey key;
                        // The first key stored for a normalized path wins, so a later entry with
                        // the same path but other ids is never reachable by path.
                        if (!fullPath2Key.TryGetValue(fullPath, out key)) {
                            key = new LockedResourcesInfoKey(lockedShareableDTO.VersionableItemId, lockedShareableDTO.ComponentItemId, lockedShareableDTO.StreamItemId);
                            fullPath2Key[fullPath] = key;
                        }
                        AllLockedResourcesKeys.Add(key);
                    }
                }

                //Extract User locks info
                monitor.Worked(2);
                // Runs after owners and file names are indexed, because extraction reads
                // contributorId2Name and FileNameDictionary.
                if (rawCache.UserLocks != null) {
                    ExtractInfoFromStreamLockReportDTO(rawCache.UserLocks, isUserLock: true);
                }


                //Extract Team locks info
                monitor.Worked(2);
                if (rawCache.TeamLocks != null) {
                    ExtractInfoFromStreamLockReportDTO(rawCache.TeamLocks, isUserLock: false);
                }
                monitor.Worked(2);

            } finally {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Walks stream, then component, then versionable lock, skipping null lists. Each entry is
        /// stored under the plain concatenation fileId+componentId+streamId, which has no
        /// separator. Dictionary.Add throws on a repeated key. The entry's component name comes
        /// from SyncCache.
        /// </summary>
        private void ExtractInfoFromStreamLockReportDTO(StreamLockReportDTO[] streamLocks, bool isUserLock) {
            foreach (StreamLockReportDTO streamLockReportDTO in streamLocks) {
                string streamId = streamLockReportDTO.StreamItemId;
                string streamName = streamLockReportDTO.StreamName;
                if (streamLockReportDTO.ComponentLockReports != null) {
                    foreach (ComponentLockReportDTO componentLockReportDTO in streamLockReportDTO.ComponentLockReports) {
                        string componentId = componentLockReportDTO.ComponentItemId;

                        if (componentLockReportDTO.VersionableLocks != null) {
                            foreach (VersionableLockDTO versionableDTO in componentLockReportDTO.VersionableLocks) {
                                string fileId = versionableDTO.VersionableItemId;
                                string contributorId = versionableDTO.ContributorItemId;
                                string contributorName;
                                // Owners missing from the snapshot get the localized
                                // unknown-contributor name instead of null.
                                if (!contributorId2Name.TryGetValue(contributorId, out contributorName)) {
                                    contributorName = FilesystemClientResources.LockInfoContributorName_Unknown;
                                }


                                var lockedResourcesInfo = new LockedResourcesInfo();
                                lockedResourcesInfo.FileId = fileId;
                                lockedResourcesInfo.ComponentId = componentId;
                                lockedResourcesInfo.StreamId = streamId;
                                lockedResourcesInfo.ContributorId = contributorId;
                                lockedResourcesInfo.FileName = GetFileName(fileId);
                                lockedResourcesInfo.ComponentName = SyncCache.Instance.GetComponentName(componentId);
                                lockedResourcesInfo.StreamName = streamName;
                                lockedResourcesInfo.ContributorName = contributorName;

                                if (isUserLock) {
                                    lockedResourcesInfo.IsUserLock = true;
                                    UserLocksDictionary.Add(fileId + componentId + streamId, lockedResourcesInfo);
                                    // Records the file id per component, so
                                    // GetLockInfoForComponent can count user and team locks
                                    // separately.
                                    AddIntoComponentId2FileIds(userLocksUnderComponentId2FileIds, componentId, fileId);
                                } else {
                                    lockedResourcesInfo.IsUserLock = false;
                                    this.TeamLocksDictionary.Add(fileId + componentId + streamId, lockedResourcesInfo);
                                    AddIntoComponentId2FileIds(teamLocksUnderComponentId2FileIds, componentId, fileId);
                                }

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The path gets the same separator and lowercase normalization as GetNormalizedFullPath
        /// but no Path.Combine, so it must already be the full sandbox path; unknown paths return
        /// null.
        /// </summary>
        public String GetLockDecoration(String fullFilePath) {
            var normFilePath = GetNormalizedPath(fullFilePath);

            LockedResourcesInfoKey key;
            if (fullPath2Key.TryGetValue(normFilePath, out key)) {
                return GetLockDecoration(key.FileId, key.ComponentId, key.StreamId);
            }
            return null;
        }

        public String GetLockDecoration(String fileId, String componentId, String streamId) {
            var lockInfo = GetLockInfo(fileId, componentId, streamId);
            return GetLockDecoration(lockInfo);
        }

        /// <summary>
        /// A user lock shows the generic user label in place of the owner's name; a null entry
        /// yields null.
        /// </summary>
        public String GetLockDecoration(LockedResourcesInfo lockInfo) {
            if (lockInfo != null) {
                if (lockInfo.IsUserLock) {
                    return string.Format(FilesystemClientResources.LockedFileDecorator, FilesystemClientResources.LockInfoContributorName_User, lockInfo.StreamName);
                } else {
                    return string.Format(FilesystemClientResources.LockedFileDecorator, lockInfo.ContributorName, lockInfo.StreamName);
                }
            }
            return null;
        }

        public LockedResourcesInfo GetLockInfo(LockedResourcesInfoKey key) {
            return GetLockInfo(key.FileId, key.ComponentId, key.StreamId);
        }

        /// <summary>
        /// User locks are checked first, so a triple present in both dictionaries reports the user
        /// lock; string concatenation treats null ids as empty.
        /// </summary>
        public LockedResourcesInfo GetLockInfo(String fileId, String componentId, String streamId) {
            LockedResourcesInfo lockInfo;
            this.UserLocksDictionary.TryGetValue(fileId + componentId + streamId, out lockInfo);
            if (lockInfo == null) {
                this.TeamLocksDictionary.TryGetValue(fileId + componentId + streamId, out lockInfo);
            }
            return lockInfo;
        }

        /// <summary>
        /// The key must already be the concatenated fileId+componentId+streamId string used by the
        /// dictionaries.
        /// </summary>
        public LockedResourcesInfo GetTeamLockInfo(String key) {
            LockedResourcesInfo lockInfo;
            this.TeamLocksDictionary.TryGetValue(key, out lockInfo);
            return lockInfo;
        }

        /// <summary>
        /// Same fallback as during extraction: an id missing from the owners list maps to the
        /// unknown-contributor name.
        /// </summary>
        public string GetContributorName(string contributorId) {
            string contributorName;
            if (!contributorId2Name.TryGetValue(contributorId, out contributorName)) {
                contributorName = FilesystemClientResources.LockInfoContributorName_Unknown;
            }
            return contributorName;
        }

        /// <summary>
        /// Returns null for item ids not seen among the locked shareables.
        /// </summary>
        public string GetFileName(string fileId) {
            string fileName;
            this.FileNameDictionary.TryGetValue(fileId, out fileName);
            return fileName;
        }

        /// <summary>
        /// The set is seeded with fileId and then Add runs again, which changes nothing; the set
        /// keeps each file id once per component.
        /// </summary>
        static void AddIntoComponentId2FileIds(Dictionary<string, HashSet<string>> dictionary, string componentId, string fileId) {
            HashSet<string> fileIds;
            if (!dictionary.TryGetValue(componentId, out fileIds)) {
                fileIds = new HashSet<string>() { fileId };
                dictionary[componentId] = fileIds;
            }
            fileIds.Add(fileId);
        }

        /// <summary>
        /// Example on Windows: SandboxPath "C:/ws" and segments ["proj","a.cs"] give
        /// "c:\ws\proj\a.cs"; lowercasing makes later lookups case-insensitive.
        /// </summary>
        private static String GetNormalizedFullPath(ShareableDTO shareableDTO) {
            string sandboxPath = shareableDTO.SandboxPath;

            sandboxPath = sandboxPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            var normPath = string.Join(Path.DirectorySeparatorChar.ToString(), shareableDTO.RelativePath.Segments);

            var fullPath = Path.Combine(sandboxPath, normPath);
            return fullPath.ToLowerInvariant();
        }

        /// <summary>
        /// Must match GetNormalizedFullPath's rules exactly, or keys in fullPath2Key are never hit.
        /// </summary>
        private static String GetNormalizedPath(string path) {
            var newPath = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            return newPath.ToLowerInvariant();
        }

        /// <summary>
        /// Last snapshot passed to Update; may be null.
        /// </summary>
        private LockedResourcesDTO rawCache;

        /// <summary>
        /// Keyed by the concatenated fileId+componentId+streamId; entries here have IsUserLock set
        /// to true, while TeamLocksDictionary holds those set to false.
        /// </summary>
        public Dictionary<string, LockedResourcesInfo> UserLocksDictionary = new Dictionary<string, LockedResourcesInfo>();
        public Dictionary<string, LockedResourcesInfo> TeamLocksDictionary = new Dictionary<string, LockedResourcesInfo>();
        /// <summary>
        /// Component id to the distinct file ids locked in it, kept separately for user and team
        /// locks.
        /// </summary>
        Dictionary<string, HashSet<string>> userLocksUnderComponentId2FileIds = new Dictionary<string, HashSet<string>>();
        Dictionary<string, HashSet<string>> teamLocksUnderComponentId2FileIds = new Dictionary<string, HashSet<string>>();

        Dictionary<String, String> contributorId2Name = new Dictionary<String, String>();
        /// <summary>
        /// Lowercased full path to its id triple, filled in from the locked shareables.
        /// </summary>
        Dictionary<string, LockedResourcesInfoKey> fullPath2Key = new Dictionary<string, LockedResourcesInfoKey>();

        public HashSet<LockedResourcesInfoKey> AllLockedResourcesKeys = new HashSet<LockedResourcesInfoKey>();
        public Dictionary<String, String> FileNameDictionary = new Dictionary<String, String>();

        /// <summary>
        /// Components with no entries report 0; a file locked in two streams of one component
        /// counts once, since the sets hold file ids only.
        /// </summary>
        public ComponentLockInfo GetLockInfoForComponent(string componentId) {
            HashSet<string> userLocks;
            this.userLocksUnderComponentId2FileIds.TryGetValue(componentId, out userLocks);

            HashSet<string> teamLocks;
            this.teamLocksUnderComponentId2FileIds.TryGetValue(componentId, out teamLocks);

            int userLocksCount = userLocks == null || userLocks.Count == 0 ? 0 : userLocks.Count;
            int teamLocksCount = teamLocks == null || teamLocks.Count == 0 ? 0 : teamLocks.Count;

            return new ComponentLockInfo(userLocksCount, teamLocksCount);
        }

    }

}
