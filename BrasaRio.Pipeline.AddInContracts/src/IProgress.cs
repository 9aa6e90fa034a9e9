using System.AddIn.Pipeline;
using System.AddIn.Contract;

namespace BrasaRio.Pipeline.AddInContracts
{
    /// <summary>
    /// Constructs a plugin-wide progress dialog that can be used for communication with the user.
    /// </summary>
    public interface IProgress : IContract
    {
        /// <summary>
        /// Checks whether user has clicked cancel on the progress dialog.
        /// </summary>
        bool IsCancellationRequested { get; }

        /// <summary>
        /// Closes the progress dialog.
        /// </summary>
        void Complete();

        /// <summary>
        /// Closes the progress dialog in the pending cancel state.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Updates total display of the progress dialog.
        /// </summary>
        /// <param name="total">Total number of steps.</param>
        /// <param name="message">Message to be displayed with the total.</param>
        /// <param name="clearStep">Whether the current step display is cleared.</param>
        void UpdateTotal(int total, string message, bool clearStep = false);

        /// <summary>
        /// Updates current step display of the progress dialog.
        /// </summary>
        /// <param name="step">Current step.</param>
        /// <param name="message">Message to be displayed at the step.</param>
        void Step(int step, string message = null);
    }
}
