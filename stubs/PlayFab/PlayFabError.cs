// Stand-in for the PlayFab client SDK's error type and codes: not PlayFab's code, only what the game and this stand-in use.
using System.Collections.Generic;
using System.Text;

namespace PlayFab {
	public enum PlayFabErrorCode {
		Success = 0,
		Unknown = 1,
		InvalidParams = 1000,
		AccountNotFound,
		AccountBanned,
		InvalidUsernameOrPassword,
		/// <summary>
		/// From here the values only count on from 1003, so they drift from PlayFab's own codes, in
		/// which 1004 is InvalidTitleId.
		/// </summary>
		UsernameNotAvailable,
		EmailAddressNotAvailable,
		InvalidSessionTicket,
		InsufficientFunds,
		ItemNotFound,
		StoreNotFound,
		WrongVirtualCurrency,
		WrongPrice,
		NoRemainingUses,
		InvalidReceipt,
		InvalidFacebookToken,
		InvalidGoogleToken,
		UsersAlreadyFriends,
		ScriptNotFound,
	}

	public class PlayFabError {
		public int HttpCode = 400;
		public string HttpStatus = "BadRequest";
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		public Dictionary<string, List<string>> ErrorDetails;
		public object CustomData;

		public string GenerateErrorReport() {
			StringBuilder report = new StringBuilder(ErrorMessage ?? Error.ToString());
			if (ErrorDetails != null)
				foreach (KeyValuePair<string, List<string>> detail in ErrorDetails)
					report.Append("\n").Append(detail.Key).Append(": ").Append(string.Join(", ", detail.Value));
			return report.ToString();
		}

		public override string ToString() { return Error + ": " + GenerateErrorReport(); }
	}

	public static class PlayFabSettings {
		public static string TitleId;
	}
}
