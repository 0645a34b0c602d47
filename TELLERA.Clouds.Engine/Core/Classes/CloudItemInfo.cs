/*
 * Immutable record of one remote item as reported by a cloud listing. The constructor that takes a
 * size makes a file; the other makes a folder with size 0. Because the folder constructor's date
 * is optional, a call with only a name, a path and a DateTime binds to it. Description feeds the
 * debugger display only.
 */
using System;
using System.Diagnostics;

namespace TELLERA.Clouds.Engine.Core.Classes
{
    [DebuggerDisplay("{" + nameof(Description) + ",nq}")]
    public class CloudItemInfo
    {
        public CloudItemInfo(string name, string path, long fileSize, DateTime lastWriteDateUtc)
        {
            this.Name = name;
            this.Path = path;
            this.IsFolder = false;
            this.FileSize = fileSize;
            this.LastWriteDateUtc = lastWriteDateUtc;
        }

        public CloudItemInfo(string name, string path, DateTime lastWriteDateUtc = default)
        {
            this.Name = name;
            this.Path = path;
            this.IsFolder = true;
            this.FileSize = 0;
            this.LastWriteDateUtc = lastWriteDateUtc;
        }

        /// <summary>
        /// Uses the first slash found in Path as delimiter, or "/" when there is none; a
        /// one-character Path is prefixed directly, so "/" and "f.bak" give "/f.bak", and folders
        /// get a trailing delimiter.
        /// </summary>
        private string Description
        {
            get
            {
                if (string.IsNullOrEmpty(this.Path))
                    return this.Name;
                var backSlash = this.Path.IndexOf('\\');
                var forwardSlash = this.Path.IndexOf('/');
                var lastSlash = forwardSlash > backSlash ? forwardSlash : backSlash;
                string delim = (lastSlash > -1) ? this.Path.Substring(lastSlash, 1) : "/";
                string fullname = this.Path.Length > 1 ? this.Path + delim + this.Name : this.Path + this.Name;

                return this.IsFolder ? fullname + delim : fullname;
            }
        }

        public string Name { get; }
        public string Path { get; }
        public bool IsFolder { get; }
        public long FileSize { get; }
        public DateTime LastWriteDateUtc { get; }
    }
}
