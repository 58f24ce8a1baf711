using System.IO;
using System.Linq;

namespace Oblatix.ManicTime.Shared
{
	public static class ResourceHelper
	{
		/// <summary>
		/// The text of this library's embedded resource whose name ends with "." + name.
		/// </summary>
		public static string GetStringResource(string name)
		{
			var assembly = typeof(ResourceHelper).Assembly;
			var resourceName = assembly.GetManifestResourceNames().Single(x => x.EndsWith("." + name));
			using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
