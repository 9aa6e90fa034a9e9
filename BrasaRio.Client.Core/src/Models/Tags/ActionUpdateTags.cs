/*
 * Public fields holding per-object tag updates and the action to take after document creation.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models.Version;

namespace BrasaRio.Client.Core.Models.Tags
{
    public class ActionUpdateTags
    {
        public List<UpdateObjectTags> UpdateObjectTags;
        public ActionAfterCreateDocumentType ActionAfterCreate;
    }
}
