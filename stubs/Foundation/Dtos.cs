// Stand-in for the Jazz SDK's com.ibm.team.foundation.dtos (PathUtil for path DTOs, VersionedContentDeletedException).
using System;
using com.ibm.team.filesystem.rest.client.core;

namespace com.ibm.team.foundation.dtos {

    public static class PathUtil {
        /// <summary>The resource path of a path DTO: its segments joined with '/' (relative, as the daemon gives them).</summary>
        public static string GetResourcePath(PathDTO path) {
            if (path == null || path.Segments == null) {
                return null;
            }
            return string.Join("/", path.Segments);
        }

        /// <summary>The last segment of the path DTO.</summary>
        public static string GetFileNameFromPath(PathDTO path) {
            if (path == null || path.Segments == null || path.Segments.Length == 0) {
                return null;
            }
            return path.Segments[path.Segments.Length - 1];
        }

        /// <summary>The last segment of a path string ('\' or '/' separated, trailing separators ignored).</summary>
        public static string GetFileNameFromPath(string path) {
            if (path == null) {
                return null;
            }
            string p = path.TrimEnd('\\', '/');
            int index = p.LastIndexOfAny(new char[] { '\\', '/' });
            return index < 0 ? p : p.Substring(index + 1);
        }
    }

    /// <summary>Thrown when the content of a versioned item was deleted from the repository.</summary>
    public class VersionedContentDeletedException : Exception {
    }
}
