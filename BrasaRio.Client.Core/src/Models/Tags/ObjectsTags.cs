/*
 * Tag values listed with a set of objects; Objects starts empty, but TagValues starts null.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.Core.Models.Tags
{
    public class ObjectsTags
    {
        public List<TagValue> TagValues { get; set; }

        public List<ObjectDescriptor> Objects { get; set; } = new List<ObjectDescriptor>();
    }
}
