/*
 * Reports the progress of long operations, counted either in steps or in file bytes, and exposes a
 * CancellationToken.
 */
using System.Threading;

namespace BrasaRio.Services.Abstracts
{
    public interface IProgress
    {
        void Complete();

        void Cancel();

        void UpdateTotal(int total, string message, bool clearStep = false);

        void UpdateTotal(string message, long totalFileSize, bool clearStep = false);

        void Step(string message = null);

        void Step(int step, string message = null);

        /// <summary>
        /// A bare integer literal binds to Step(int), so a byte count must be typed long to reach
        /// this overload.
        /// </summary>
        void Step(long fileSizeStep, string message = null);

        void UpdateMessage(string message);

        CancellationToken CancellationToken { get; }

        int MessageMaxLenght { get; }
    }
}
