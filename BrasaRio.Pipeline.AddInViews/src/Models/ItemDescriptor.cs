/*
 * Serializable reference to an item by path, flagged as a folder or not. The parameterless
 * constructor leaves Path null and IsFolder false.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.Models
{
    [Serializable]
    public class ItemDescriptor
    {
        public String Path { get; set; }
        public bool IsFolder { get; set; }

        public ItemDescriptor()
        {
        }

        public ItemDescriptor(String path, bool isFolder)
        {
            Path = path;
            IsFolder = isFolder;
        }
    }
}
