// Stand-in for the Facebook SDK's AccessToken: not Facebook's code. No one logs in here, so CurrentAccessToken stays null.
namespace Facebook.Unity {
	public class AccessToken {
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
	}
}
