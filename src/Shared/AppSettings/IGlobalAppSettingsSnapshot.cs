namespace Oblatix.ManicTime.Shared.AppSettings
{
	/// <summary>
	/// Registered by the program that loads the plug-in.
	/// </summary>
	public interface IGlobalAppSettingsSnapshot
	{
		string DataDir();
		string TempDir();
	}
}
