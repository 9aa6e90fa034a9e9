/*
 * Describes a folder or document by its DavPath and derives the rest from that path string. Type
 * and Parent are worked out on first read by Detect and GetParent and kept in the type and parent
 * fields. Equality and hashing look only at the path, so the typed Equals treats two descriptors
 * with the same path as equal whatever their subclass or flags, while the object overload also
 * needs the same runtime type. IsReadOnly and IsDeletable are linked only in IsReadOnly's setter,
 * so the order of assignment matters.
 */
namespace BrasaRio.Services.Models
{
    using System;
    using Newtonsoft.Json;
    using Json;
    using WebDavClient.Models;
    using Constants;

    /// <summary>
    /// Descriptor of folder or document.
    /// Identifid by path or by guid (for Create objects when path unknown).
    /// </summary>
    public class ObjectDescriptor : IEquatable<ObjectDescriptor>
    {
        #region fields

        /// <summary>
        /// Sole input to type detection, parent lookup, equality and hashing; GetParent writes a
        /// TrimEnd copy back into it.
        /// </summary>
        private DavPath path;
        private string guid;
        /// <summary>
        /// Null until Type is first read, then holds what Detect returned.
        /// </summary>
        private ObjectType? type;
        /// <summary>
        /// Filled by the Parent getter; stays null when GetParent finds no parent.
        /// </summary>
        private ObjectDescriptor parent;

        private bool isReadOnly;
        private bool isDeletable;

        #endregion
        #region public methods

        /// <summary>
        /// Creates new object descriptor for <see cref="path"/>
        /// </summary>
        /// <param name="path">The path</param>
        /// <param name="isReadOnly">The value indicating whether current descriptor is read only</param>
        /// <returns>Created object descriptor</returns>
        public static ObjectDescriptor Create(DavPath path, bool isReadOnly)
        {
            // IsDeletable is assigned after IsReadOnly, so a read-only descriptor ends up not
            // deletable and a writable one deletable.
            return new ObjectDescriptor { Path = path, IsReadOnly = isReadOnly, IsDeletable = !isReadOnly };
        }

        #endregion
        #region public properties

        /// <summary>
        /// Gets or sets the path of document or folder.
        /// </summary>
        [JsonConverter(typeof(DavPathConverter))]
        public DavPath Path
        {
            get
            {
                return path;
            }

            set
            {
                path = value;
            }
        }

        /// <summary>
        ///  Gets or sets the guid of folder or document.
        /// </summary>
        public string Id
        {
            get
            {
                return this.guid;
            }

            set
            {
                this.guid = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of object descriptor. See <see cref="ObjectType"/>
        /// </summary>
        public ObjectType Type
        {
            get
            {
                if (!this.type.HasValue)
                {
                    this.type = this.Detect();
                }

                return this.type.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether current object descriptor is readonly (e.g. created for shared option)
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }

            set
            {
                this.isReadOnly = value;
                // Setting false leaves isDeletable unchanged, and a later IsDeletable = true still
                // takes effect, so the read-only rule holds only when IsReadOnly is assigned after
                // IsDeletable.
                if (this.isReadOnly)
                {
                    this.isDeletable = false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this object descriptor could be traited as deletable.
        /// Returns false if current desctiptor is readonly
        /// </summary>
        public bool IsDeletable
        {
            get
            {
                return this.isDeletable;
            }

            set
            {
                this.isDeletable = value;
            }
        }

        /// <summary>
        /// Gets the parent folder of document or folder.
        /// </summary>
        public ObjectDescriptor Parent
        {
            get
            {
                // A found parent is kept; a null result is not stored, so GetParent runs again on
                // the next read.
                return this.parent ?? (this.parent = this.GetParent());
            }
        }

        /// <summary>
        /// Classifies by the path string alone: null or empty gives Invalid, no trailing '/' gives
        /// Document, a trailing '/' gives one of the folder kinds.
        /// </summary>
        private ObjectType Detect()
        {
            if (!string.IsNullOrEmpty(this.path?.GetValue()))
            {
                if (this.path.GetValue().EndsWith("/"))
                {
                    // it's folder
                    switch (this.path.GetValue())
                    {
                        case "/Contents/":
                            return ObjectType.ContentsFolder;
                        case "/Trash/":
                            return ObjectType.TrashFolder;
                        case "/Home/":
                            return ObjectType.HomeFolder;
                        case "/BrasaRioConfig/":
                            return ObjectType.BrasaRioConfigFolder;
                        case "/":
                            return ObjectType.RootFolder;
                        default:
                            // Splitting on '/' gives 4 parts only one level below Trash, e.g.
                            // "/Trash/x/" gives "", "Trash", "x", ""; "/Trash/x/y/" gives 5 and
                            // ends as Folder.
                            if (this.path.StartsWith("/Trash/") && this.path.GetValue().Split(new[] { '/' }).Length == 4)
                            {
                                return ObjectType.TrashFolder;
                            }

                            break;
                    }

                    // Same depth test for Home: "/Home/user/" is HomeFolder, deeper folders are
                    // plain Folder.
                    if (this.path.StartsWith("/Home/") && this.path.GetValue().Split(new[] { '/' }).Length == 4)
                    {
                        return ObjectType.HomeFolder;
                    }

                    return ObjectType.Folder;
                }

                return ObjectType.Document;
            }

            return ObjectType.Invalid;
        }

        public bool IsChildOf(ObjectDescriptor parentToCheck)
        {
            return this.IsChildOf(parentToCheck.Path);
        }

        public bool IsChildOf(DavPath pathTocheck)
        {
            if (this.path == null)
            {
                return false;
            }

            // A plain case-insensitive string prefix test that excludes the path itself; the
            // trailing '/' of a folder path is what keeps "/Contents/AB/x" from counting as a
            // child of "/Contents/A/".
            return this.path.GetValue().StartsWith(pathTocheck.GetValue(), StringComparison.OrdinalIgnoreCase) && !this.IsEqualsTo(pathTocheck);
        }

        public bool IsEqualsTo(ObjectDescriptor parentToCheck)
        {
            return this.IsEqualsTo(parentToCheck.path);
        }

        public bool IsEqualsTo(DavPath pathTocheck)
        {
            // Uses the DavPath == operator, whereas Equals below calls DavPath.Equals.
            return this.path == pathTocheck;
        }

        private ObjectDescriptor GetParent()
        {
            // No parent for a missing or empty path, for the root, or for a path not starting with
            // '/'.
            if (this.path == null || string.IsNullOrEmpty(this.path.ToString()) || this.path == ObjectDescriptors.Root.Path || !this.path.StartsWith("/"))
            {
                return null;
            }

            // Rewrites this descriptor's own path, so reading Parent can change Path.
            this.path = new DavPath(this.path.ToString().TrimEnd());

            // A folder's trailing '/' is dropped first so the last '/' found is the one before the
            // final segment.
            var temppath = this.path.EndsWith("/") ? new DavPath(this.path.Substring(0, this.path.ToString().Length - 1)) : this.path;

            int lastindexOf = temppath.LastIndexOf("/", StringComparison.CurrentCulture);
            // "/Contents/A/doc.txt" has its last '/' at 11, giving "/Contents/A/"; "/Contents/A/"
            // becomes "/Contents/A" with last '/' at 9, giving "/Contents/"; "/Contents/" becomes
            // "/Contents" with last '/' at 0, giving the root path.
            temppath = lastindexOf == 0 ? ObjectDescriptors.Root.Path : new DavPath(temppath.Substring(0, lastindexOf + 1));

            // The parent carries only a path, so it is neither read-only nor deletable.
            return new ObjectDescriptor { Path = temppath };
        }

        public override string ToString()
        {
            return this.Path != null ? this.Path.GetValue() : string.Empty;
        }

        public bool Equals(ObjectDescriptor other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A descriptor without a path equals only itself, not another pathless descriptor.
            if (this.path == null)
            {
                return false;
            }

            return this.path.Equals(other.Path);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ObjectDescriptor)obj);
        }

        public override int GetHashCode()
        {
            if (this.path == null)
            {
                // Zero for a missing path, otherwise the path's hash, matching equality by path.
                return 0;
            }

            return this.path.GetHashCode();
        }

        #endregion
    }
}
