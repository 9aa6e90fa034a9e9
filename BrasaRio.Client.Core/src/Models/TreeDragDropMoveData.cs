/*
 * A tree move drop payload: a destination descriptor, the dragged list elements and a nullable
 * source tab id.
 */
using System;
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class TreeDragDropMoveData
    {
        public ObjectDescriptor Destination { get; set; }

        public List<ListViewItemElement> Items { get; set; }

        public Guid? SourceTabId { get; set; }
    }
}
