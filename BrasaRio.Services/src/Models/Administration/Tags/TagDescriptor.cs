/*
 * Identifies a tag by an optional namespace and a name, and compares tags on those two fields.
 */
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Services.Models.Administration.Tags
{
    public class TagDescriptor : ITagDescriptor
    {
        public string Id 
        {
            get
            {
                // Joins namespace and name without a separator, so after Id = 'ns/title' this
                // getter returns 'nstitle' while InternalName returns 'ns/title'.
                return string.IsNullOrEmpty(Namespace)
                    ? Name
                    : Namespace + Name;
            }
            set
            {
                // Splits on '/' and keeps only the first two parts: 'ns/title' sets Namespace 'ns'
                // and Name 'title', and 'a/b/c' drops 'c'. Without a slash, only Name changes and
                // any earlier Namespace stays.
                var parts = value?.Split(new char[] { '/' });
                if (parts != null && parts.Length > 1)
                {
                    Namespace = parts[0];
                    Name = parts[1];
                }
                else
                    Name = value;
            }
        }

        public string InternalName 
        {
            get
            {
                return string.IsNullOrEmpty(Namespace)
                    ? Name
                    : Namespace + "/" + Name;
            }
        }

        public string Namespace { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }

        public string FilePath { get; set; }

        public override bool Equals(object other)
        {
            var another = other as TagDescriptor;
            if (another == null)
                return false;

            // DisplayName and FilePath play no part in equality; the comparison is ordinal and
            // accepts nulls.
            return string.Equals(Namespace, another.Namespace) && string.Equals(Name, another.Name);
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
