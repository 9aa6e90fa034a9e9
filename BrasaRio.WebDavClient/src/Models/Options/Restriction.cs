namespace BrasaRio.WebDavClient.Models.Options
{
    /// <summary>
    /// One block of the restrictions header, such as LICENSE or INSTANCE. -1 means no limit was
    /// sent for that period.
    /// </summary>
    public class Restriction
    {
        public string Title { get; set; }
        public int PerDay { get; set; }
        public int PerWeek { get; set; }
        public int PerMonth { get; set; }
    }
}
