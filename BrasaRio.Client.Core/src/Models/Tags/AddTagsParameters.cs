/*
 * An add-tags request: an action type, existing and required tag ids, and a callback that receives
 * a list of ids.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models.Tags
{
    public class AddTagsParameters
    {
        public AddTagsActionType ActionType { get; set; }
        public List<string> ExistingTagIds { get; set; }
        public List<string> RequiredTagIds { get; set; }
        public Action<List<string>> AddCallback { get; set; }
    }
}
