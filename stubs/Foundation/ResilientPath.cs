// Stand-in for the Jazz SDK's com.ibm.team.foundation.core.io.ResilientPath (path operations tolerant of separators and case).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.ibm.team.foundation.core.io {

    /// <summary>
    /// Path operations: both '\' and '/' count as separators, duplicate and trailing separators are ignored,
    /// paths compare without case.
    /// </summary>
    public static class ResilientPath {
        private static readonly char Sep = Path.DirectorySeparatorChar;

        /// <summary>The path with one kind of separator, no duplicate or trailing separator, "." and ".." resolved.</summary>
        public static string GetResilientPath(string path) {
            if (path == null) {
                return null;
            }
            string p = path.Trim().Replace('\\', Sep).Replace('/', Sep);
            if (p.Length == 0) {
                return p;
            }
            string root = GetRoot(p);
            string rest = p.Substring(root.Length);
            List<string> segments = new List<string>();
            foreach (string segment in rest.Split(Sep)) {
                if (segment.Length == 0 || segment == ".") {
                    continue;
                }
                if (segment == ".." && segments.Count > 0 && segments[segments.Count - 1] != "..") {
                    segments.RemoveAt(segments.Count - 1);
                    continue;
                }
                if (segment == ".." && root.Length > 0) {
                    continue;
                }
                segments.Add(segment);
            }
            if (segments.Count == 0 && root.Length > 3 && root[0] == Sep && root[1] == Sep) {
                return root.TrimEnd(Sep); // UNC share root without its trailing separator
            }
            return root + string.Join(Sep.ToString(), segments.ToArray());
        }

        /// <summary>Two paths are the same ignoring case, separators and trailing separators.</summary>
        public static bool Equals(string path1, string path2) {
            if (path1 == null || path2 == null) {
                return path1 == null && path2 == null;
            }
            return string.Equals(GetResilientPath(path1), GetResilientPath(path2), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Joins a path and a relative path (leading separators of the second part are ignored).</summary>
        public static string Combine(string path1, string path2) {
            if (string.IsNullOrEmpty(path2)) {
                return GetResilientPath(path1);
            }
            if (string.IsNullOrEmpty(path1)) {
                return GetResilientPath(path2);
            }
            string second = GetResilientPath(path2);
            if (GetRoot(second).Length > 0 && !IsSeparator(second[0])) {
                return second; // path2 is a drive-rooted path of its own
            }
            second = second.TrimStart(Sep);
            string first = GetResilientPath(path1);
            if (first.Length == 0 || IsSeparator(first[first.Length - 1])) {
                return GetResilientPath(first + second);
            }
            return GetResilientPath(first + Sep + second);
        }

        /// <summary>True when the path is absolute; null when the path is null, empty or not a valid path.</summary>
        public static bool? IsPathRooted(string path) {
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) {
                return null;
            }
            return GetRoot(GetResilientPath(path)).Length > 0;
        }

        /// <summary>The parent of the path, or null when the path has no parent (a root, or empty).</summary>
        public static string GetDirectoryName(string path) {
            string p = GetResilientPath(path);
            if (string.IsNullOrEmpty(p)) {
                return null;
            }
            string root = GetRoot(p);
            if (p.Length == root.Length) {
                return null;
            }
            int index = p.LastIndexOf(Sep);
            if (index < root.Length) {
                return root.Length > 0 ? root : string.Empty;
            }
            return p.Substring(0, index);
        }

        /// <summary>The last segment of the path.</summary>
        public static string GetFileName(string path) {
            string p = GetResilientPath(path);
            if (p == null) {
                return null;
            }
            string root = GetRoot(p);
            if (p.Length == root.Length) {
                return string.Empty;
            }
            int index = p.LastIndexOf(Sep);
            return index < 0 ? p : p.Substring(index + 1);
        }

        /// <summary>True when <paramref name="child"/> is below <paramref name="parent"/> (not the same path).</summary>
        public static bool IsChildOf(string child, string parent) {
            string c = GetResilientPath(child);
            string p = GetResilientPath(parent);
            if (string.IsNullOrEmpty(c) || string.IsNullOrEmpty(p) || c.Length <= p.Length) {
                return false;
            }
            if (!c.StartsWith(p, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            return IsSeparator(p[p.Length - 1]) || c[p.Length] == Sep;
        }

        /// <summary>True when <paramref name="child"/> is <paramref name="parent"/> or below it.</summary>
        public static bool IsSameOrChildOf(string child, string parent) {
            return Equals(child, parent) || IsChildOf(child, parent);
        }

        /// <summary>True when the path is a valid path of an existing folder.</summary>
        public static bool ValidateDirectoryPath(string path) {
            return IsPathRooted(path) != null && Directory.Exists(path);
        }

        /// <summary>True when <paramref name="child"/> is directly in <paramref name="parent"/>.</summary>
        public static bool IsDirectChildOf(string child, string parent) {
            return IsChildOf(child, parent) && Equals(GetDirectoryName(child), parent);
        }

        /// <summary>The path of <paramref name="path"/> relative to <paramref name="basePath"/> ("" when they are the same).</summary>
        public static string GetRelativePath(string path, string basePath) {
            string p = GetResilientPath(path);
            string b = GetResilientPath(basePath);
            if (string.IsNullOrEmpty(b) || p == null) {
                return p;
            }
            if (Equals(p, b)) {
                return string.Empty;
            }
            if (IsChildOf(p, b)) {
                return p.Substring(b.Length).TrimStart(Sep);
            }
            if (!string.Equals(GetRoot(p), GetRoot(b), StringComparison.OrdinalIgnoreCase)) {
                return p; // different roots: no relative path
            }
            string[] ps = p.Substring(GetRoot(p).Length).Split(new char[] { Sep }, StringSplitOptions.RemoveEmptyEntries);
            string[] bs = b.Substring(GetRoot(b).Length).Split(new char[] { Sep }, StringSplitOptions.RemoveEmptyEntries);
            int common = 0;
            while (common < ps.Length && common < bs.Length && string.Equals(ps[common], bs[common], StringComparison.OrdinalIgnoreCase)) {
                common++;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = common; i < bs.Length; i++) {
                if (sb.Length > 0) sb.Append(Sep);
                sb.Append("..");
            }
            for (int i = common; i < ps.Length; i++) {
                if (sb.Length > 0) sb.Append(Sep);
                sb.Append(ps[i]);
            }
            return sb.ToString();
        }

        private static bool IsSeparator(char c) {
            return c == '\\' || c == '/';
        }

        /// <summary>The root part of a normalised path: "C:\", "C:", "\\server\share\", "/" or "".</summary>
        private static string GetRoot(string p) {
            if (p.Length >= 2 && p[1] == ':' && char.IsLetter(p[0])) {
                return (p.Length >= 3 && IsSeparator(p[2])) ? p.Substring(0, 3) : p.Substring(0, 2);
            }
            if (p.Length >= 2 && IsSeparator(p[0]) && IsSeparator(p[1])) {
                // UNC: \\server\share\
                int server = p.IndexOf(Sep, 2);
                if (server < 0) return p;
                int share = p.IndexOf(Sep, server + 1);
                return share < 0 ? p : p.Substring(0, share + 1);
            }
            if (p.Length >= 1 && IsSeparator(p[0])) {
                return p.Substring(0, 1);
            }
            return string.Empty;
        }
    }
}
