using UnityEngine;

namespace EvlaLor {
	public class BattleController : MonoBehaviour {
		public static BattleController Instance;

		// Set in the inspector to play a battle on its own, without the saved story.
		public bool isBattleDebug = false;

		private void Awake () {
			Instance = this;
		}
	}
}
