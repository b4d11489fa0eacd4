// Stand-in for Prime31's EtceteraAndroid native sharing: not Prime31's code. It logs what it is asked to share.
using UnityEngine;

namespace Prime31 {
	public static class EtceteraAndroid {
		public static void shareWithNativeShareIntent(string text, string subject, string chooserTitle, string fileUri = null) {
			Debug.Log("Share (" + chooserTitle + "): subject \"" + subject + "\", text \"" + text + "\"" + (fileUri != null ? ", file " + fileUri : ""));
		}
	}
}
