/*
 * Helpers for periodic work and cancellation. Run repeatedly waits a period and then calls an
 * action until it is cancelled, and CancelToken cancels and disposes a token source while logging
 * any error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utilities
{
    public static class TaskUtilities
    {
        /// <summary>
        /// The period runs from the end of one action to the start of the next, so slow actions
        /// stretch the cycle. Any failure in Delay, such as cancellation or a negative period, ends
        /// the loop quietly, while an exception from the action itself propagates and faults the
        /// returned task.
        /// </summary>
        public static async Task Run(Action action, TimeSpan period, CancellationToken cancellationToken)
        {
            while (true)
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;
                    await Task.Delay(period, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                    break;
                }
                action();
            }
        }



        public static void CancelToken(CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                if (cancellationTokenSource == null)
                    return;
                if (!cancellationTokenSource.IsCancellationRequested)
                {
                    if (cancellationTokenSource.Token.CanBeCanceled)
                        cancellationTokenSource.Cancel();
                }
                // Disposes the source whether or not this call did the cancelling.
                cancellationTokenSource.Dispose();
            }
            catch (Exception err)
            {
                // Exceptions, including those from callbacks that Cancel runs, are logged and not
                // rethrown.
                Logger.TraceError(err);
            }
        }
    }
}
