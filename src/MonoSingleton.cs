using UnityEngine;

namespace EvlaLor {
	// A component of which there is one, made on first use when there is none.
	public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>, new() {
		static T instance;

		public static T Instance {
			get {
				if (instance == null) {
					instance = new T ();
				}
				return instance;
			}
		}
	}
}
