namespace BrasaRio.Pipeline.HostViews
{
    /// <summary>
    /// Progress reporting; plugins should poll IsCancellationRequested during long work.
    /// </summary>
    public interface IProgressHostView
    {
        bool IsCancellationRequested { get; }
        void Complete();
        void Cancel();

        /// <summary>
        /// clearStep resets the current step count.
        /// </summary>
        void UpdateTotal(int total, string message, bool clearStep = false);

        /// <summary>
        /// Updates current step. If step is higher, than total, it updates total automatically
        /// </summary>
        void Step(int step, string message = null);
    }
}
