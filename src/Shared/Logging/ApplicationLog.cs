/*
 * Sends log text and exceptions to standard error, apart from normal output. An exception is
 * written in full, stack trace included.
 */
using System;

namespace Oblatix.ManicTime.Shared.Logging
{
	public static class ApplicationLog
	{
		public static void WriteInfo(string message)
		{
			Console.Error.WriteLine(message);
		}

		public static void WriteError(Exception ex)
		{
			Console.Error.WriteLine(ex);
		}
	}
}
