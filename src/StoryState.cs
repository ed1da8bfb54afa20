namespace EvlaLor {
	// Where the story is, as its StoryState variable says.
	public enum StoryState {
		MAP,
		STORY,
		BATTLE
	}
}
