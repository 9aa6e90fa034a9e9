/*
 * Display option describing a toolbar button by its identifier, text, icon path and tooltip.
 */
namespace BrasaRio.Pipeline.AddInViews.Display
{
    public interface IToolbarOption : IOption
    {
        string Id { get; }

        string ButtonText { get; }

        string IconPath { get; }

        string Tooltip { get; }
    }
}
