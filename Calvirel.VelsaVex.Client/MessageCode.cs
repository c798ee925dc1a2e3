namespace Calvirel.VelsaVex.Client
{
	/// <summary>
	/// Summary description for MessageCode.
	/// </summary>
	public class MessageCode
	{
		/// <summary>
		/// Public constructor, unlike FrameName and FunctionName, so instances can be created
		/// though every member is a constant.
		/// </summary>
		public MessageCode()
		{}

		// Message identifier contants
		// common.application
		public const string APP_EXIT = "DorneDor.Application.Exit";
		public const string APP_HELP = "DorneDor.Application.Help";
		public const string APP_MINIMIZE = "DorneDor.Application.Minimize";
		public const string APP_BARBIE_HOME = "DorneDor.Application.Barbie.Home";
		public const string APP_UPDATE = "DorneDor.Application.Update";

		public const string SKIP_DEVICE = "DorneDor.Application.SkipDevice";

		/// <summary>
		/// The prefix here is "BGrils", not "DorneDor"; a handler matching on the prefix alone will
		/// miss these two and MAIN_LAUNCH_IE.
		/// </summary>
		public const string APP_BEGIN_CLICK_MOVE = "BGrils.Application.BeginClickMove";
		public const string APP_END_CLICK_MOVE	= "BGrils.Application.EndClickMove";


		// frame.target
		public const string WELCOME_NEXT = "DorneDor.Screen.Welcome.Next";
		public const string WELCOME_OPEN = "DorneDor.Screen.Welcome.Open";

		// type of user
		public const string USERTYPE_OPEN		= "DorneDor.Screen.UserType.Open";
		public const string USERTYPE_NEW_USER   = "DorneDor.Screen.UserType.New";
		public const string USERTYPE_OLD_USER   = "DorneDor.Screen.UserType.Old";
		public const string USERTYPE_NEW_SUBMIT	= "DorneDor.Screen.UserType.SubmitNew";
		public const string USERTYPE_OLD_SUBMIT = "DorneDor.Screen.UserType.SubmitOld";

		// best friend
		public const string FRIEND_OPEN  = "DorneDor.Screen.Friend.Open";
		public const string FRIEND_SUBMIT = "DorneDor.Screen.Friend.Submit";

		// main screen
		public const string MAIN_LAUNCH_IE = "BGrils.Screen.Main.LaunchIE";
		public const string MAIN_LAUNCH_WMP = "DorneDor.Screen.Main.LaunchWMP";
		public const string MAIN_OPEN = "DorneDor.Screen.Main.Open";

		// options screen
		public const string OPTIONS_LAUNCH_ARCOBAT = "DorneDor.Screen.Options.LaunchArcobat";
		public const string OPTIONS_OPEN = "DorneDor.Screen.Options.Open";
		public const string OPTIONS_ABOUT = "DorneDor.Screen.Options.About";
		public const string OPTIONS_CLOSE = "DorneDor.Screen.Options.Close";

		// Attach VelsaVex compatible USB mass storage device
		public const string DEVICE_CONNECTED = "DorneDor.Screen.Device.Connected";

	}
}
