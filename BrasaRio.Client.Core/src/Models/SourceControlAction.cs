/*
 * Four source control actions with implicit values 0 to 3.
 */
namespace BrasaRio.Client.Core.Models
{
    public enum SourceControlAction
    {
        CheckIn,
        CheckOut,
        UndoCheckout,
        Subscribe
    }
}
