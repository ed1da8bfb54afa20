namespace EvlaLor {
	public enum GameState {
		NEW_GAME,
		RESUME_GAME
	}

	// The game's entry: how it was started.
	public class Main : MonoSingleton<Main> {
		public GameState CurrentState;
	}
}
