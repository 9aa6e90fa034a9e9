/*
 * A serializable wrapper holding one path string; the parameterless constructor leaves Path null,
 * and the other constructor assigns it.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.Models
{
    [Serializable]
    public class DavPath
    {
        private string _path;

        public string Path
        {
            get { return _path;}
            set { _path = value;}
        }

        public DavPath()
        {
            
        }

        public DavPath(string path)
        {
            Path = path;
        }
    }
}
