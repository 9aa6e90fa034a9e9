/*
 * These are serializable item references: ItemDescriptor holds a path and a folder flag, and
 * NamedDescriptor adds a name.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.Models
{
    /// <summary>
    /// There is no Equals or GetHashCode override, so two descriptors with the same Path are still
    /// different dictionary keys.
    /// </summary>
    [Serializable]
    public class ItemDescriptor
    {
        public string Path { get; set; }

        public bool IsFolder { get; set; }

        public ItemDescriptor()
        {
        }

        public ItemDescriptor(string path, bool isFolder)
        {
            Path = path;
            IsFolder = isFolder;
        }
    }

    [Serializable]
    public class NamedDescriptor : ItemDescriptor
    {
        public string Name { get; set; }

        public NamedDescriptor()
        {
        }

        public NamedDescriptor(string path, string name, bool isFolder) : base(path, isFolder)
        {
            Name = name;
        }
    }
}
