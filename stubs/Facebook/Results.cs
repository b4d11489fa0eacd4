// Stand-in for the Facebook SDK's result types (IResult, ILoginResult, IAppInviteResult): not Facebook's code.
namespace Facebook.Unity {
	public interface IResult {
		bool Cancelled { get; }
		string Error { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult {
		AccessToken AccessToken { get; }
	}

	public interface IAppInviteResult : IResult {}

	/// <summary>The one answer this stand-in gives: cancelled by the user, no error, no token.</summary>
	class Result : ILoginResult, IAppInviteResult {
		public bool Cancelled { get { return true; } }
		public string Error { get { return null; } }
		public string RawResult { get { return "{\"cancelled\":true}"; } }
		public AccessToken AccessToken { get { return null; } }
	}
}
