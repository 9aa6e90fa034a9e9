/*
 * Handle for a running operation's progress: a total with a message, steps, completion,
 * cancellation and a cancellation check.
 */
namespace BrasaRio.Pipeline.AddInViews
{
    public interface IProgress
    {
        bool IsCancellationRequested { get; }

        void Complete();

        void Cancel();

        void UpdateTotal(int total, string message, bool clearStep = false);

        void Step(int step, string message = null);
    }
}
