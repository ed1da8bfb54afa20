// Stand-in for the Unity engine, which is not rebuilt here: only the few members
// that the game's scripts call, so that they build and run outside Unity.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine {
	public class GameObject {
	}

	public class MonoBehaviour {
		public GameObject gameObject { get; } = new GameObject ();

		// There is no scene here to take the object out of.
		public static void Destroy (GameObject obj) {
		}
	}

	public class TextAsset {
		public TextAsset (string text) {
			this.text = text;
		}

		public string text { get; }
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class HeaderAttribute : Attribute {
		public HeaderAttribute (string header) {
		}
	}

	public static class Debug {
		public static void Log (object message) {
			Console.WriteLine (message);
		}
	}

	// Public fields, as Unity's serializer takes them.
	public static class JsonUtility {
		public static string ToJson (object obj) {
			return JsonConvert.SerializeObject (obj);
		}

		public static void FromJsonOverwrite (string json, object objectToOverwrite) {
			JsonConvert.PopulateObject (json, objectToOverwrite);
		}
	}

	// Kept in a file beside the program, so that the values outlive the run.
	public static class PlayerPrefs {
		static readonly string path = Path.Combine (AppContext.BaseDirectory, "PlayerPrefs.json");
		static Dictionary<string, string> prefs;

		static Dictionary<string, string> Prefs {
			get {
				if (prefs == null) {
					prefs = File.Exists (path) ? JsonConvert.DeserializeObject<Dictionary<string, string>> (File.ReadAllText (path)) : new Dictionary<string, string> ();
				}
				return prefs;
			}
		}

		public static string GetString (string key, string defaultValue) {
			string value;
			return Prefs.TryGetValue (key, out value) ? value : defaultValue;
		}

		public static void SetString (string key, string value) {
			Prefs [key] = value;
		}

		public static void Save () {
			File.WriteAllText (path, JsonConvert.SerializeObject (Prefs));
		}
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
	}
}
