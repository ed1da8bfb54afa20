/*
 * Each property reads and writes the PlayerPrefs string stored under a key spelled like its own
 * name.
 */
using UnityEngine;

namespace EvlaLor {
	// What the game saves between runs, kept in PlayerPrefs.
	public static class LocalStorage {
		public static string achievementsJSON {
			get { return Get ("achievementsJSON"); }
			set { Set ("achievementsJSON", value); }
		}

		public static string checkpointState {
			get { return Get ("checkpointState"); }
			set { Set ("checkpointState", value); }
		}

		public static string storyState {
			get { return Get ("storyState"); }
			set { Set ("storyState", value); }
		}

		static string Get (string key) {
			// A key that was never set reads as an empty string, not null.
			return PlayerPrefs.GetString (key, string.Empty);
		}

		static void Set (string key, string value) {
			PlayerPrefs.SetString (key, value);
			// Every set is written out at once rather than waiting for a later save.
			PlayerPrefs.Save ();
		}
	}
}
