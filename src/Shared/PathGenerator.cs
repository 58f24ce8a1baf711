using System.IO;

namespace Oblatix.ManicTime.Shared
{
	public static class PathGenerator
	{
		/// <summary>
		/// path + suffix, or path + the smallest free number from 1 up + suffix.
		/// </summary>
		public static string GetNextFreeFilePath(string path, string suffix)
		{
			var freePath = path + suffix;
			for (var number = 1; File.Exists(freePath); number++)
				freePath = path + number + suffix;
			return freePath;
		}
	}
}
