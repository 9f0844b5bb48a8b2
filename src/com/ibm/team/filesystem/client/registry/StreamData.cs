/*
 * Caches one project area's streams and, keyed by stream item id, each stream's component list,
 * loading both from FilesystemClient on first request. GetStreamList and GetComponentList fill the
 * caches lazily. The Refresh methods drop cached entries and fetch again, but only while the
 * project area is STARTED; otherwise they return empty lists. The Add, Remove, Set and Update
 * methods edit the cached lists in place, so callers see changes without a refetch. Most cache
 * access runs under one lock, and a separate ComponentFolderData tracks the project area's
 * component folder.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.process;
using com.ibm.team.process.client;
using com.ibm.team.process.common;
using com.ibm.team.repository;
using com.ibm.team.scm;
using com.ibm.team.scm.client;
using com.ibm.team.scm.common;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.client.resources;

namespace com.ibm.team.filesystem.client.registry
{
    class StreamData
    {

        /// <summary>
        /// Project area whose streams are cached; its State gates every refresh and lazy fetch, and
        /// its Parent is passed to component fetches and to the folder data.
        /// </summary>
        private ProjectAreaWorkingCopy projectArea;
        /// <summary>
        /// Replaced wholesale by FetchStreamsForProjectArea, so a reference obtained earlier from
        /// GetStreamList points at the old, cleared list.
        /// </summary>
        private List<StreamWorkingCopy> streamList = new List<StreamWorkingCopy>();
        /// <summary>
        /// A missing key means the stream's components have not been fetched yet; a present key,
        /// even with an empty list, counts as a cache hit in GetComponentList.
        /// </summary>
        private Dictionary<String, List<ComponentWorkingCopy>> componentListByStream = new Dictionary<String, List<ComponentWorkingCopy>>();
        private ComponentFolderData folderData;
        private IProcessClient processClient = ProcessFactory.GetProcessClient();
        private ScmClient scmClient = ScmClient.DefaultInstance;
        /// <summary>
        /// Set after the first successful stream fetch so GetStreamList contacts the server only
        /// once.
        /// </summary>
        private bool fetchedStreams = false;
        /// <summary>
        /// Guards streamList and componentListByStream; C# lock is reentrant, so methods holding it
        /// can call others that take it again, as SetAllComponentsForStream does.
        /// </summary>
        private Object instanceLock = new Object();

        internal StreamData(ProjectAreaWorkingCopy projectArea, IProgressMonitor monitor)
        {
            this.projectArea = projectArea;
            folderData = new ComponentFolderData(projectArea.Parent, projectArea);
        }

        public void AddNewStream(StreamWorkingCopy stream, List<ComponentWorkingCopy> components)
        {
            lock(instanceLock){
		        streamList.Add(stream);
		        // The stream's ItemId must not already have a component list, since Dictionary.Add
		        // throws ArgumentException on a duplicate key after the stream has already been
		        // appended.
		        componentListByStream.Add(stream.DTO.ItemId, components);
	        }
        }

        public StreamWorkingCopy GetStreamWorkingCopy(Workspace stream)
        {
            return GetStreamWorkingCopy(stream.ItemId);
        }

        /// <summary>
        /// Linear search by item id string; returns the first match, or null when the stream is not
        /// cached.
        /// </summary>
        public StreamWorkingCopy GetStreamWorkingCopy(String streamId)
        {
            lock(instanceLock){
                foreach (StreamWorkingCopy streamWC in streamList) {
                    if (streamWC.DTO.ItemId.Equals(streamId))
                        return streamWC;
                }
            }
	        return null;
        }
	
        /// <summary>
        /// RefreshStreams needs to clear out the entire stream list and the entire component lists for each stream.
        /// </summary>
        public List<StreamWorkingCopy> RefreshStreams(IProgressMonitor monitor)
        {
            // Work is split 10 up front, 80 for the fetch and 10 in finally, totalling the 100
            // units begun here.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_refreshing_streams, 100);
	        try {
                monitor.Worked(10);
		        // A project area in any other state leaves both caches untouched.
		        if (this.projectArea.State == ProjectAreaState.STARTED) {
                    lock(instanceLock){
                        streamList.Clear();
                        // Clearing every stream's components makes the next GetComponentList for
                        // any stream fetch again.
                        componentListByStream.Clear();
                    }
                    return FetchStreamsForProjectArea(new SubProgressMonitor(monitor, 80), false);
		        }
		        else {
			        return new List<StreamWorkingCopy>();
		        }
	        }
	        finally {
		        monitor.Worked(10);
		        ProgressMonitorUtil.Done(monitor);
	        }
        }

        public List<ComponentWorkingCopy> RefreshComponentsForStream(StreamWorkingCopy stream, IProgressMonitor monitor)
        {
	        monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_refreshing_stream, 100);
	        try {
                monitor.Worked(10);
		        if (this.projectArea.State == ProjectAreaState.STARTED) {
			        // The cached entry must go first, because FetchComponentsForStream only stores
			        // its result when the stream has no list yet.
			        RemoveAllComponentsFromStream(stream);
                    return FetchComponentsForStream(stream, new SubProgressMonitor(monitor, 80));
		        }
		        else {
			        return new List<ComponentWorkingCopy>();
		        }
	        }
	        finally {
		        monitor.Worked(10);
                ProgressMonitorUtil.Done(monitor);
	        }
        }

        public StreamWorkingCopy RefreshStream(ProjectAreaWorkingCopy projectArea, String workspaceId, IProgressMonitor monitor)
        {
	        monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_workspaces, 100);
            monitor.Worked(10);
            try
            {
                // Uses the project area passed in, not the field, then merges the result through
                // UpdateStream so existing references to the cached working copy see the new
                // values.
                StreamWorkingCopy streamWC = FilesystemClient.DefaultInstance.GetStream(projectArea, workspaceId, true, new SubProgressMonitor(monitor, 95));
                return UpdateStream(streamWC);
            }
	        finally {
		        monitor.Done();
	        }
        }

        /// <summary>
        /// This should only be called the first time through for a stream data's project area.
        /// </summary>
        public List<StreamWorkingCopy> FetchStreamsForProjectArea(IProgressMonitor monitor, Boolean fetchChildren)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_streams, 100);
            try
            {
                monitor.Worked(5);
                lock(instanceLock){
                    streamList.Clear();
                    // The old list is emptied before it is replaced, so anyone holding it sees no
                    // streams; if the fetch throws, the field keeps that emptied list.
                    streamList = FilesystemClient.DefaultInstance.GetStreamsForProjectArea(this.projectArea, new SubProgressMonitor(monitor, 90));
                }
                // Reached only when the fetch succeeds; on an exception the error is traced and
                // rethrown with this flag unchanged.
                fetchedStreams = true;
                // Returns the live cache list, not a copy.
                return streamList;
            }
            catch (Exception e)
            {
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, e.ToString());
                throw;
            }
	        finally {
                monitor.Worked(5);
                monitor.Done();
	        }
        }

        public void RemoveStream(StreamWorkingCopy stream)
        {
	        // Wraps the single stream so it goes through the same locking and error handling as
	        // RemoveStreams.
	        List<StreamWorkingCopy> streams = new List<StreamWorkingCopy>();
	        streams.Add(stream);
	        this.RemoveStreams(streams);
        }

        /// <summary>
        /// Copies values from the passed object into the corresponding object in our cache.
        /// Returns the cached object.
        /// </summary>
        public StreamWorkingCopy UpdateStream(StreamWorkingCopy stream)
        {
            // Cached object identity is kept: if stream id X is cached as object A and a new
            // object B arrives, B's values are copied into A and A is returned; if X is not
            // cached, B itself is appended and copied onto itself.
            StreamWorkingCopy cachedStreamWC = GetStreamWorkingCopy(stream.DTO.ItemId);
            if (cachedStreamWC == null) {
                lock(instanceLock){
                    streamList.Add(stream);
                }
                cachedStreamWC = stream;
            }
            cachedStreamWC.DTO = stream.DTO;
	        cachedStreamWC.StreamVisibility = stream.StreamVisibility;
	        cachedStreamWC.ParentProjectArea = stream.ParentProjectArea;
	        cachedStreamWC.ParentTeamArea = stream.ParentTeamArea;
            // The display name is recomputed only after all four values have been copied.
            cachedStreamWC.UpdateDisplayName();
	        return cachedStreamWC;
        }

        public void RemoveStreams(List<StreamWorkingCopy> streams)
        {
	        try {
		        // The lock is taken per stream, and a TeamRepositoryException ends the loop early
		        // and is logged rather than rethrown.
		        foreach (StreamWorkingCopy stream in streams) {
                    lock (instanceLock)
                    {
                        RemoveAllComponentsFromStream(stream);
                        RemoveStream(streamList, stream);
			        }
		        }
	        } catch (TeamRepositoryException e) {
		        RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, e.ToString());
	        }
	
        }
	
        /// <summary>
        /// Matches by item id rather than reference, so a different working copy of the same stream
        /// removes the cached one; only the first match is removed.
        /// </summary>
        private void RemoveStream(List<StreamWorkingCopy> streamList, StreamWorkingCopy stream)
        {
	        StreamWorkingCopy streamToRemove = null;
		        foreach (StreamWorkingCopy sWC in streamList) {
			        if (sWC.DTO.ItemId.Equals(stream.DTO.ItemId)) {
				        streamToRemove = sWC;
				        break;
			        }
		        }
		        // Removal happens after the loop has ended, so the list is not changed while it is
		        // being enumerated.
		        if (streamToRemove != null) {
			        streamList.Remove(streamToRemove);
		        }
        }

        public List<StreamWorkingCopy> GetStreamList(IProgressMonitor monitor)
        {
	        monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_streams, 100);
	        try {
                monitor.Worked(10);
                // Fetches only the first time and only for a STARTED project area; otherwise the
                // current list is returned, which may be empty.
                if (!fetchedStreams && this.projectArea.State == ProjectAreaState.STARTED)
                {
			            FetchStreamsForProjectArea(new SubProgressMonitor(monitor, 80), false);
		        }
                return streamList;
	        }
	        finally {
		        monitor.Worked(10);
		        monitor.Done();
	        }
        }

        /// <summary>
        /// Returns the current set of streams held by the stream data object.
        /// </summary>
        internal List<StreamWorkingCopy> GetCachedStreamList()
        {
            // Takes no lock and never fetches, so before any fetch this is simply the empty
            // initial list.
            return streamList;
        }

        private List<ComponentWorkingCopy> FetchComponentsForStream(StreamWorkingCopy stream, IProgressMonitor monitor)
        {
	        monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_components, 100);
	        
            List<ComponentWorkingCopy> workingCopyList = new List<ComponentWorkingCopy>();
            try {
                monitor.Worked(5);
                // Components are fetched from the server by stream item id, under the project
                // area's Parent.
                List<WorkspaceComponentDTO> compDTOList = FilesystemClient.DefaultInstance.RefreshComponentsForWorkspace(this.projectArea.Parent, stream.DTO.ItemId, new SubProgressMonitor(monitor, 70));
		        foreach (WorkspaceComponentDTO comp in compDTOList) {
                    BaselineDTO baseline = comp.Baseline;
			        // Components without a baseline are skipped and traced, so the result can be
			        // shorter than the server's list.
			        if (baseline != null) {
                        ComponentWorkingCopy componentWC = new ComponentWorkingCopy(comp.ItemId, comp.Name, stream.DTO, stream.Repository,
                            comp.Owner.ItemId, baseline.Id, baseline.Name, new SourceArtifactVisibility(comp.ReadScope.ReadScope, comp.ReadScope.DefersTo == null ? null : comp.ReadScope.DefersTo.ItemId));
				        workingCopyList.Add(componentWC);
			        }
			        else {
				        RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, "Null baseline info for component " + comp.Name);
			        }
		        }
                lock(instanceLock){
			        // If a list was stored for this stream in the meantime, that list stays cached
			        // and the freshly built one is only returned.
			        if (!componentListByStream.ContainsKey(stream.DTO.ItemId)) {
				        componentListByStream.Add(stream.DTO.ItemId, workingCopyList);
			        }
		        }
		        return workingCopyList;
	        }
	        catch (Exception e) {
		        RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, e);
                throw;
	        }
	        finally {
		        monitor.Worked(5);
		        monitor.Done();
	        }
        }

        /// <summary>
        /// Returns the removed list, or a new empty list when none was cached; afterwards
        /// GetComponentList will fetch again for this stream.
        /// </summary>
        public List<ComponentWorkingCopy> RemoveAllComponentsFromStream(StreamWorkingCopy stream)
        {
	        List<ComponentWorkingCopy> oldComps = null;
            lock(instanceLock){
                if (componentListByStream.ContainsKey(stream.DTO.ItemId)) {
                    oldComps = componentListByStream[stream.DTO.ItemId];
                    componentListByStream.Remove(stream.DTO.ItemId);
                    return oldComps;
                }
                else {
                    return new List<ComponentWorkingCopy>();
                }
            }
        }

        /// <summary>
        /// Matches by component item id and edits the cached list in place: cached [A, B, C] with
        /// components [B, D] leaves [A, C], and D is ignored; a stream with no cached list is left
        /// alone.
        /// </summary>
        public void RemoveComponentsFromStream(StreamWorkingCopy stream,
                List<ComponentWorkingCopy> components) {
	        List<ComponentWorkingCopy> oldComps = null;
	        List<ComponentWorkingCopy> removedComps;
            lock(instanceLock){
		        removedComps = new List<ComponentWorkingCopy>();
		        if (componentListByStream.ContainsKey(stream.DTO.ItemId)) {
				        oldComps = componentListByStream[stream.DTO.ItemId];
				        foreach (ComponentWorkingCopy oldComp in oldComps) {
					        foreach (ComponentWorkingCopy comp in components) {
						        if (comp.ItemId.Equals(oldComp.ItemId)) {
							        removedComps.Add(oldComp);
							        break;
						        }
					        }
				        }
				        // Matches are collected first and removed afterwards so the cached list is
				        // not modified while enumerating it.
				        foreach (ComponentWorkingCopy comp in removedComps) {
					        oldComps.Remove(comp);
				        }
		        }
	        }
        }

        /// <summary>
        /// Same as the overload above, but matching raw component item id strings.
        /// </summary>
        public void RemoveComponentsFromStream(StreamWorkingCopy stream,
                List<String> componentIds) {
	        List<ComponentWorkingCopy> oldComps = null;
	        List<ComponentWorkingCopy> removedComps;
            lock(instanceLock){
		        removedComps = new List<ComponentWorkingCopy>();
		        if (componentListByStream.ContainsKey(stream.DTO.ItemId)) {
				        oldComps = componentListByStream[stream.DTO.ItemId];
				        foreach (ComponentWorkingCopy oldComp in oldComps) {
					        foreach (String compId in componentIds) {
						        if (compId.Equals(oldComp.ItemId)) {
							        removedComps.Add(oldComp);
							        break;
						        }
					        }
				        }
				        foreach (ComponentWorkingCopy comp in removedComps) {
					        oldComps.Remove(comp);
				        }
		        }
	        }
        }

        public List<ComponentWorkingCopy> GetComponentList(StreamWorkingCopy stream, IProgressMonitor monitor)
        {
	        monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_components, 100);
	        try {
                monitor.Worked(10);
                // The lock is held across the server fetch, so other cache calls wait until it
                // finishes; a cache hit returns the live list.
                lock(instanceLock){
                    if (componentListByStream.ContainsKey(stream.DTO.ItemId)) {
                        return componentListByStream[stream.DTO.ItemId];
                    }
                    return FetchComponentsForStream(stream, new SubProgressMonitor(monitor, 80));
                }
	        }
	        finally {
		        monitor.Worked(10);
		        monitor.Done();
	        }
        }

        public void SetAllComponentsForStream(StreamWorkingCopy stream,
                List<ComponentWorkingCopy> compList) {
            lock(instanceLock){
	            // Removing first keeps the following Add from hitting a duplicate key.
	            RemoveAllComponentsFromStream(stream);
		        componentListByStream.Add(stream.DTO.ItemId, compList);
	        }
        }

        /// <summary>
        /// Appends only when the stream already has a cached list, otherwise does nothing;
        /// duplicates are not checked.
        /// </summary>
        internal void AddComponentsForStream(StreamWorkingCopy stream, List<ComponentWorkingCopy> compList)
        {
            List<ComponentWorkingCopy> workingList = null;
	        lock(instanceLock){
		        if (componentListByStream.ContainsKey(stream.DTO.ItemId)) {
				        workingList = componentListByStream[stream.DTO.ItemId];
				        workingList.AddRange(compList);
		        }
	        }
        }

        /// <summary>
        /// Replaces entries by item id: removes cached components whose ids appear in compList,
        /// then appends compList; the stream must already have a cached list, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        internal void SetComponentsForStream(StreamWorkingCopy stream,
                List<ComponentWorkingCopy> compList) {
	        List<ComponentWorkingCopy> comps;
	        lock(instanceLock) {
						
		        RemoveComponentsFromStream(stream, compList);
				comps = componentListByStream[stream.DTO.ItemId];
				comps.AddRange(compList);
	        }
        }

        /// <summary>
        /// Only components a stream already holds are replaced: a stream cached as [A, B] given
        /// [B2, C2], where B2 shares B's id, gets updatedCompList [B2] and ends as [A, B2]; C2 is
        /// not added.
        /// </summary>
        public void UpdateComponentsInAllStreams(List<ComponentWorkingCopy> compList)
        {
            lock (instanceLock)
            {
                foreach (StreamWorkingCopy streamWC in streamList)
                {
                    if (componentListByStream.ContainsKey(streamWC.DTO.ItemId))
                    {
                        List<ComponentWorkingCopy> oldCompList = componentListByStream[streamWC.DTO.ItemId];
                        List<ComponentWorkingCopy> updatedCompList = new List<ComponentWorkingCopy>();
                        foreach (ComponentWorkingCopy comp in compList)
                            foreach (ComponentWorkingCopy compWC in oldCompList)
                            {
                                if (compWC.ItemId.Equals(comp.ItemId))
                                {
                                    updatedCompList.Add(comp);
                                    break;
                                }
                            }
                        // copying in new lists allows us to avoid scrubbing the current comp lists for entries
                        // to replace
                        SetComponentsForStream(streamWC, updatedCompList);
                    }
                }
            }
        }

        /// <summary>
        /// The refresh flag is passed straight to the folder data, which gets 80 of the 100 work
        /// units.
        /// </summary>
        internal List<ComponentWorkingCopy> GetComponentsForFolder(bool refreshFlag, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_components, 100);
		    monitor.Worked(10);
		    try {
                return folderData.GetComponents(refreshFlag, new SubProgressMonitor(monitor, 80));
	        }
	        finally {
		        monitor.Done();
	        }
        }

        /// <summary>
        /// Same as the overload above, but without a refresh flag.
        /// </summary>
        internal List<ComponentWorkingCopy> GetComponentsForFolder(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_components, 100);
		    monitor.Worked(10);
		    try {
			    return folderData.GetComponents(new SubProgressMonitor(monitor, 80));
	        }
	        finally {
		        monitor.Done();
	        }
        }
        public void RemoveComponentsFromFolder(List<ComponentWorkingCopy> comps) 
	{
		// Does nothing when there is no folder data.
		if (folderData != null) {
			foreach(ComponentWorkingCopy comp in comps) {
				folderData.RemoveComponent(comp);
			}
		}
	}
	
	public void AddComponentsToFolder(List<ComponentWorkingCopy> comps)
	{
		if (folderData != null) {
			foreach(ComponentWorkingCopy comp in comps) {
				// The Contains check keeps a component from being added to the folder twice.
				if (!folderData.Contains(comp)) {
                    folderData.AddComponent(comp);
                }
			}
		}
	}
    }
}
