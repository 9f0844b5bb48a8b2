using System;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.common;
using com.ibm.team.foundation.core;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.client;

namespace com.ibm.team.filesystem.client
{
    public class CopyFileAreaUtils
    {
       
        public static CopyFileAreaUtils DefaultInstance
        {
            get
            {
                // Check and creation share one lock, so concurrent first callers all get the same
                // instance.
                lock (lockClass)
                {
                    if (instance == null)
                    {
                        instance = new CopyFileAreaUtils();
                    }

                    return instance;
                }
            }
        }

        // Location under the user's miscellaneous application 
        private static readonly String APP_DIR = EnvironmentUtil.GetRelativeApplicationDirectory() 
                                               + FilesystemClientResources.TemporaryCopyFileAreaCreationUtils_temp_cfa + DateTime.Now.ToString("yyyyMMdd-HHmm");

        private static readonly Object lockClass = new Object();
        private static readonly Object lockInstance = new Object();
        private static CopyFileAreaUtils instance = null;


        /**
         * Used in the earlier version of POJ tool, where a default flow target (w/RW) was created as well as the temp.cfa.
         * This flow target is no longer required.
         *  temp.cfa is still used when a default path is not specified <default_path>.temp.<datetime>
         */
        public String AcquireACopyFileArea(IProgressMonitor monitor)
        {
            // The 10 units match the 2 + 6 + 2 reported below, so every path fills the monitor.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.TemporaryCopyFileAreaCreationUtils_operation_acquiring_cfa, 10);

            try
            {
                monitor.Worked(2);

                String copyAreaFullPath = SyncCache.Instance.GetCopyFileArea();
				// A cached copy area returns at once and skips the client lookup.
				if (copyAreaFullPath != null)
				{
					return copyAreaFullPath;
				}

				FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 6));
				// Reached only when the cache holds no copy area.
				return FileSystemConstants.NO_CFA;
			}
            finally
            {
                // Runs on the early return too, so Done is always called.
                monitor.Worked(2);
                monitor.Done();
            }
        }
	}
} // end of namespace
