using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Constants
{
    /// <summary>
    /// Well-known server locations. Folder paths end with a slash, except the snippets paths, so
    /// code that joins a child name onto these paths must handle both forms.
    /// </summary>
    public static class ObjectDescriptors
    {
        /// <summary>
        /// User views
        /// </summary>
        /// <param name="username">Current Username</param>
        /// <returns>Path to User Views</returns>
        public static ObjectDescriptor UserViews(string username)
        {
            // The username is inserted into the path as given, so a name containing "/" would
            // point at a different folder.
            return new ObjectDescriptor
            {
                Path = new DavPath($"/Home/{username}/.views/")
            };
        }

        /// <summary>
        /// User snippets
        /// </summary>
        /// <param name="username">Current Username</param>
        /// <returns>Path to users snippets</returns>
        public static ObjectDescriptor UserSnippets(string username)
        {
            // Unlike the views path, this path has no trailing slash.
            return new ObjectDescriptor
            {
                Path = new DavPath($"/Home/{username}/Snippets")
            };
        }

        /// <summary>
        /// The root
        /// </summary>
        public static readonly ObjectDescriptor Root = new ObjectDescriptor
        {
            Path = new DavPath("/")
        };

        /// <summary>
        /// The contents
        /// </summary>
        public static ObjectDescriptor Contents = new ObjectDescriptor
        {
            Path = new DavPath("/Contents/")
        };

        /// <summary>
        /// The trash
        /// </summary>
        public static ObjectDescriptor Trash = new ObjectDescriptor
        {
            Path = new DavPath("/Trash/")
        };

        /// <summary>
        /// The home
        /// </summary>
        public static ObjectDescriptor Home = new ObjectDescriptor
        {
            Path = new DavPath("/Home/")
        };

        /// <summary>
        /// The brasaRio configuration
        /// </summary>
        public static ObjectDescriptor BrasaRioConfig = new ObjectDescriptor
        {
            Path = new DavPath("/BrasaRioConfig/")
        };

        /// <summary>
        /// The images
        /// </summary>
        public static ObjectDescriptor Images = new ObjectDescriptor
        {
            Path = new DavPath("/BrasaRioConfig/Images/")
        };

        /// <summary>
        /// The meta tags
        /// </summary>
        public static ObjectDescriptor MetaTags = new ObjectDescriptor
        {
            Path = new DavPath("/BrasaRioConfig/MetaTags/")
        };

        /// <summary>
        /// The master documents
        /// </summary>
        public static ObjectDescriptor MasterDocuments = new ObjectDescriptor
        {
            Path = new DavPath("/BrasaRioConfig/MasterDocuments/")
        };

        /// <summary>
        /// The master documents snippets
        /// </summary>
        public static ObjectDescriptor MasterDocumentsSnippets = new ObjectDescriptor
        {
            Path = new DavPath("/BrasaRioConfig/MasterDocuments/Snippets")
        };

        /// <summary>
        /// The templates
        /// </summary>
        public static ObjectDescriptor Templates = new ObjectDescriptor
        {
            Path = new DavPath("/BrasaRioConfig/Templates/")
        };

        /// <summary>
        /// The reports
        /// </summary>
        public static ObjectDescriptor Reports = new ObjectDescriptor
        {
            Path = new DavPath("/BrasaRioConfig/Reports/")
        };

        /// <summary>
        /// The views
        /// </summary>
        public static ObjectDescriptor Views = new ObjectDescriptor
        {
            Path = new DavPath("/BrasaRioConfig/Views/")
        };

        /// <summary>
        /// The plugins
        /// </summary>
        public static ObjectDescriptor Plugins = new ObjectDescriptor
        {
            Path = new DavPath("/BrasaRioConfig/Client Extensions/Windows/")
        };
    }
}
