/*
 * Defines string keys for the warning and error message boxes, with Warn or Err as the third
 * dotted segment. Public constants are copied into callers at build time, so a changed value needs
 * those callers rebuilt.
 */
namespace Calvirel.VelsaVex.Client
{
	/// <summary>
	/// Error codes for warning and error message box
	/// </summary>
	public class ErrorCode
	{
		public const string WIN_WARNING_WSCANCEL =	"Dornedor.Win.Warn.WsCancel";
		public const string WIN_WARNING_GENERIC	=	"Dornedor.Win.Warn.Generic";
		public const string WIN_WARNING_DEVICE	=	"Dornedor.Win.Warn.Device";
		public const string WIN_ERROR_GENERIC = 	"Dornedor.Win.Err.Generic";
		public const string WIN_ERROR_WSFAIL = 		"Dornedor.Win.Err.WsFail";
		public const string WIN_ERROR_UNEXPECT = 	"Dornedor.Win.Err.Unexpected";
		public const string WIN_ERROR_INPUT =		"Dornedor.Win.Err.Input";
		public const string WIN_ERROR_DEVICE =		"Dornedor.Win.Err.Device";
	}
}
