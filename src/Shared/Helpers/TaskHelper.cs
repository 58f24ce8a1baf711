using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Helpers
{
	public static class TaskHelper
	{
		/// <summary>
		/// Runs the action again, up to retries more times, after each TException that retryWhen
		/// accepts; any other exception propagates at once.
		/// </summary>
		public static async Task PerformTaskWithRetryAsync<TException>(Func<Task> action,
			Func<TException, bool> retryWhen, int retries, TimeSpan delay, bool throwOnLastFailure,
			CancellationToken cancellationToken = default) where TException : Exception
		{
			for (var attempt = 0; ; attempt++)
			{
				try
				{
					await action().ConfigureAwait(false);
					return;
				}
				catch (TException ex) when (retryWhen(ex) && attempt < retries)
				{
				}
				catch (TException ex) when (retryWhen(ex) && !throwOnLastFailure)
				{
					return;
				}

				await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
