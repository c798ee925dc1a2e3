/*
 * Gathers frame label strings as constants in a class that cannot be instantiated, since its only
 * constructor is private. Public constants are copied into callers at build time, so an assembly
 * that uses one must be rebuilt before a changed value takes effect.
 */
namespace Calvirel.VelsaVex.Client
{
	/// <summary>
	/// All the frame name defined in flash
	/// </summary>
	public class FrameName
	{
		private FrameName()
		{}

		// reserved frame label
		public const string START	= "start";

		// attach device
		public const string VERIFY_USB_DEVICE = "AttachDeviceScreen";
		public const string CHECK_REG_CODE_FROM_REGISTRY = "CheckRegCodeFromRegistry";
		public const string CHECK_REG_CODE_EXISTENCE = "CheckRegCodeExistence";

		public const string FINISH = "Finish";

		public const string MAIN_SCREEN = "MainScreen";
		public const string ATTACH_FRIEND_DEVICE = "AttachFriendDeviceScreen";

		public const string CHECK_CONNECTION = "CheckConnection";

		public const string BEST_FRIEND_SCREEN = "BestFriendScreen";
		public const string GREETING = "Greeting";

		public const string WELCOME_SCREEN = "WelcomeScreen";
		/// <summary>
		/// Holds the same value as VERIFY_USB_DEVICE, so code using either constant names the same
		/// frame label.
		/// </summary>
		public const string ATTACH_DEVICE_SCREEN = "AttachDeviceScreen";
		public const string FRIEND_ENABLE_NEXT = "FriendEnableNext";
		public const string ENABLE_NEXT = "EnableNext";
		public const string USER_TYPE_SCREEN = "UserTypeScreen";

		public const string NEW_USER_SCREEN = "NewUserScreen";

		public const string EXISTING_USER_SCREEN = "ExistingUserScreen";
		public const string STORE_REG_CODE = "StoreRegCode";
		public const string OPTIONS_SCREEN = "OptionsScreen";
	}
}
