/*
 * Wraps a list of help links in one container object.
 */
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models
{
    public class HelpLinks
    {
        public List<HelpLink> HelpLinkList { get; set; }
    }
}
