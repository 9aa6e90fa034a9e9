using System;

namespace BrasaRio.Pipeline.AddInContracts.Models
{
    /// <summary>
    /// Represents path to the BrasaRio service that stored internally as a string
    /// but passed to the clients in on of 3 formats that can be converted one to another 
    /// </summary>
    [Serializable]
    public class DavPath
    {
        /// <summary>
        /// Backing field for Path; the setter stores the value exactly as given, with no check or
        /// conversion.
        /// </summary>
        private string _path;

        /// <summary>
        /// Null and empty values are accepted and kept unchanged.
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }

            set
            {
                _path = value;
            }
        }
    }
}
