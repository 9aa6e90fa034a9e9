/*
 * Display option that supplies the text for a main menu entry.
 */
namespace BrasaRio.Pipeline.AddInViews.Display
{
    public interface IMainMenuOption : IOption
    {
        string MainMenuText { get; }
    }
}
