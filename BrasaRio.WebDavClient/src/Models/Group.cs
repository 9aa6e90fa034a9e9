/*
 * A group from the admin answer: its name and two flags.
 */
namespace BrasaRio.WebDavClient.Models
{
    public class Group
    {
        public string Name { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsProtected { get; set; }
    }
}
