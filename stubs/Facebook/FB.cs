// Stand-in for the Facebook SDK's FB entry point: not Facebook's code. It initialises, is never logged in, and answers a login or an invite as cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity {
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public static class FB {
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>Becomes initialised on a later frame, then calls onInitComplete.</summary>
		public static void Init(InitDelegate onInitComplete) {
			EngineLoop.Post(() => {
				IsInitialized = true;
				if (onInitComplete != null) onInitComplete();
			});
		}

		public static void ActivateApp() {
			Debug.Log("FB: ActivateApp");
		}

		/// <summary>There is no Facebook here: the login answers cancelled on a later frame and nobody is logged in.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) {
			Debug.Log("FB: login asked for " + string.Join(",", permissions) + ": cancelled");
			EngineLoop.Post(() => { if (callback != null) callback(new Result()); });
		}

		public static void LogOut() {
			AccessToken.CurrentAccessToken = null;
		}

		public static class Mobile {
			/// <summary>There is no Facebook here: the invite answers cancelled on a later frame.</summary>
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback) {
				Debug.Log("FB: app invite " + appLinkUrl + ": cancelled");
				EngineLoop.Post(() => { if (callback != null) callback(new Result()); });
			}
		}
	}
}
