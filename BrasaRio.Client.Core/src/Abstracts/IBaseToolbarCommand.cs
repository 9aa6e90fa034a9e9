namespace BrasaRio.Client.Core.Abstracts
{
    /// <summary>
    /// A command that can stand on the toolbar; Id is what the preferences store.
    /// </summary>
    public interface IBaseToolbarCommand
    {
        string Id { get; }
        string Content { get; set; }
        string Tooltip { get; set; }
    }
}
