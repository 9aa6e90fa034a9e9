/*
 * Item reference that adds a display name. The three-argument constructor passes the path and
 * folder flag to the ItemDescriptor constructor.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.Models
{
    [Serializable]
    public class NamedDescriptor : ItemDescriptor
    {
        public String Name { get; set; }

        public NamedDescriptor()
        {
        }

        public NamedDescriptor(String path, String name, bool isFolder) : base(path, isFolder)
        {
            Name = name;
        }
    }
}
