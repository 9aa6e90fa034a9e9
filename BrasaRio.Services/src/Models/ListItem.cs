/*
 * Minimal entry pairing a Guid Id with a Name string.
 */
using System;

namespace BrasaRio.Services.Models
{
    public class ListItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
