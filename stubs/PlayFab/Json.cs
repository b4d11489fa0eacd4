// Stand-in for the PlayFab client SDK's JSON helpers: not PlayFab's code, it hands on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace PlayFab.Json {
	public static class JsonWrapper {
		public static string SerializeObject(object obj) { return JsonConvert.SerializeObject(obj); }
		public static T DeserializeObject<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
		public static object DeserializeObject(string json) { return JsonConvert.DeserializeObject(json); }
	}

	public static class PlayFabSimpleJson {
		public static string SerializeObject(object obj) { return JsonConvert.SerializeObject(obj); }
		public static T DeserializeObject<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
		public static object DeserializeObject(string json) { return JsonConvert.DeserializeObject(json); }
	}
}
