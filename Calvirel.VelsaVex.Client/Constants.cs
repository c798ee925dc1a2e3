/*
 * Holds shared client values: a flash movie file name, a color, registry key paths and three
 * server addresses. The static constructor fills the three addresses from appSettings, each with a
 * built-in default, and runs once before any static readonly field is first read, so the addresses
 * then stay fixed for the process.
 */
namespace Calvirel.VelsaVex.Client
{
	#region Imports

	using System.Drawing;
	using System.Configuration;

	#endregion

	/// <summary>
	/// Summary description for Constants.
	/// </summary>
	public class Constants
	{
		public const string SWF_NAME_DORNEDOR = "DorneDor.swf";
		internal static readonly Color TRANSPARENT_COLOR = Color.FromArgb(40, 255, 60);

		public static readonly string BARBIE_HOME;
		public static readonly string BARBIE_MMOC;
		public static readonly string BARBIE_UPDATE;

		public const string INSTRUCTION_PATH = "";

		public const string IE_REG_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\IEXPLORE.EXE";
		public const string WMPLAYER_REG_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\wmplayer.exe";
		public const string ADOBEREADER_REG_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe";

		static Constants()
		{
			// A missing key and an empty value both take the default; a whitespace-only value is
			// kept as given.
			string setting = ConfigurationManager.AppSettings["Calvirel.VelsaVex.Home"];
			if(!string.IsNullOrEmpty(setting))
			{
				BARBIE_HOME = setting;
			}
			else
			{
				BARBIE_HOME = @"http://www.dollsite.example";
			}

			setting = ConfigurationManager.AppSettings["Calvirel.VelsaVex.MMOC"];
			if(!string.IsNullOrEmpty(setting))
			{
				BARBIE_MMOC = setting;
			}
			else
			{
				BARBIE_MMOC = @"http://mmoc.dollsite.example";
			}

			setting = ConfigurationManager.AppSettings["Calvirel.VelsaVex.UpdateServer"];
			if (!string.IsNullOrEmpty(setting))
			{
				BARBIE_UPDATE = setting;
			}
			else
			{
				BARBIE_UPDATE =@"http://192.168.8.108/autoupdate/AutoUpdate.asp";
			}
		}
	}
}
