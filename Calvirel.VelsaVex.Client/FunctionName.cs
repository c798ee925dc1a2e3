/*
 * Lists remote function names as string constants, grouped by their first dotted segment: Common,
 * Application, Registration, BestFriend, Options, Main and Device. The private constructor
 * prevents instances, so the class serves only as a holder for these values.
 */
namespace Calvirel.VelsaVex.Client
{
	/// <summary>
	/// Remote function names
	/// The format is "ClassName.MethodName"
	/// </summary>
	public class FunctionName
	{
		private FunctionName(){}

		// common
		public const string GO_TO_SCREEN			= "Common.GoToScreen";
		public const string SHOW_ERROR				= "Common.ShowError";

		// application
		public const string OPEN_HELP_SCREEN		= "Application.OpenHelpScreen";

		// registration
		public const string GET_REG_CODE			= "Registration.GetRegCode";
		/// <summary>
		/// GET_REG_CODE1 to GET_REG_CODE4 are separate literal strings beside GET_REG_CODE, none
		/// built from another, so each needs its own edit.
		/// </summary>
		public const string GET_REG_CODE1			= "Registration.GetRegCode1";
		public const string GET_REG_CODE2			= "Registration.GetRegCode2";
		public const string GET_REG_CODE3			= "Registration.GetRegCode3";
		public const string GET_REG_CODE4			= "Registration.GetRegCode4";
		public const string GET_SCREENNAME			= "Registration.GetScreenName";

		public const string GET_PASSWORD			= "Registration.GetPassword";
		public const string GET_CONFIRMPWD			= "Registration.GetConfirmPwd";
		public const string GET_ANSWER				= "Registration.GetAnswer";
		public const string GET_QUESTION			= "Registration.GetQuestion";
		public const string GET_AGE					= "Registration.GetAge";

		public const string ADD_AGE_GROUP			= "Registration.AddAgeGroup";
		public const string ADD_QUESTION			= "Registration.AddQuestion";

		// best friend
		public const string GET_FRIEND_NAME			= "BestFriend.GetFriendScreenName";
		/// <summary>
		/// The constant name and the method segment differ, Greeting against SetGreetingMessage, so
		/// search by value when tracing a call.
		/// </summary>
		public const string BEST_FRIEND_GREETING	= "BestFriend.SetGreetingMessage";

		// options
		public const string OPEN_OPTIONS_SCREEN		= "Options.OpenOptionsScreen";
		public const string CLOSE_OPTIONS_SCREEN	= "Options.CloseOptionsScreen";

		// main screen
		public const string NEW_BEST_FRIEND			= "Main.GreetingBestFriend";
		public const string HIDE_MAIN_SCREEN		= "Main.HideMainScreen";

		// device
		public const string ENABLE_NEXT_BUTTON		= "Device.EnableNextButton";
		public const string DISABLE_NEXT_BUTTON		= "Device.DisableNextButton";
	}
}
