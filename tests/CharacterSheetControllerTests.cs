/*
 * Drives a character sheet through its ink story and checks that the sheet's values, events,
 * checkpoint, resumed state and achievements follow it. The constructor runs before each test. It
 * clears the saved strings in LocalStorage, sets Main to a new game and drops any
 * BattleController, so no test sees another's saves or debug battle. StartGame loads a sheet
 * through Program and calls InitStory. Play advances the story as far as it goes and then takes
 * the given choices. Several values are compared at once as object arrays, so a failure shows them
 * all.
 */
using System;
using System.Collections.Generic;
using Ink.Runtime;
using Xunit;

// The controller's Instance, Main and LocalStorage are static.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace EvlaLor.Tests {
	// Each test sets the character sheet going as the start does, with nothing saved.
	public class CharacterSheetControllerTests {
		/// <summary>
		/// The order counts: the first four entries are checked against the army rule and the rest
		/// against one squad each by index in byTroop, and TotalTroops sets them to 1 through 10.
		/// </summary>
		static readonly string[] troops = { "bears", "wolves", "deer", "foxes", "bloodpledge_spearmen", "steppe_riders", "oakleaf_archers", "northblaze_knights", "dark_regiments", "outremerers" };

		public CharacterSheetControllerTests () {
			LocalStorage.achievementsJSON = string.Empty;
			LocalStorage.checkpointState = string.Empty;
			LocalStorage.storyState = string.Empty;
			// NEW_GAME keeps InitStory from restoring storyState, which the resume test shows
			// happens under RESUME_GAME.
			MonoSingleton<Main>.Instance.CurrentState = GameState.NEW_GAME;
			// The resume test turns on battle debug through Program.Awake, so this clears it for
			// the next test.
			BattleController.Instance = null;
		}

		static CharacterSheetController StartGame () {
			CharacterSheetController sheet = Program.LoadCharacterSheet ();
			// InitStory must follow loading; tests that need to change the sheet first call
			// LoadCharacterSheet and InitStory themselves.
			sheet.InitStory ();
			return sheet;
		}

		// Continues the story, then takes each choice in turn, continuing after it.
		static void Play (CharacterSheetController sheet, params int[] choices) {
			while (sheet.Story.canContinue) {
				sheet.Story.Continue ();
			}
			// Each index refers to the choices open at that moment, after the story has been
			// continued as far as it goes.
			foreach (int choice in choices) {
				sheet.Story.ChooseChoiceIndex (choice);
				Play (sheet);
			}
		}

		[Fact]
		public void NewGameReadsTheStartingSheet () {
			CharacterSheetController sheet = StartGame ();

			// Expected order: Gold, Life, MaxLife, Glory, MaxGlory, SecondWeapon, Bears.
			Assert.Equal (new object[] { 10, 20, 20, 1, 10, "none", 0 }, new object[] { sheet.Gold, sheet.Life, sheet.MaxLife, sheet.Glory, sheet.MaxGlory, sheet.SecondWeapon, sheet.Bears });
			Assert.True (sheet.Insight);
			Assert.False (sheet.Strength);
			Assert.False (sheet.HasFleet);
			Assert.False (sheet.HasSiegeMachines);
			Assert.Equal ("coalhorn", sheet.BattleLocation.ToString ());
		}

		[Fact]
		public void SheetFollowsTheStory () {
			CharacterSheetController sheet = StartGame ();
			List<int> lives = new List<int> ();
			List<int> glories = new List<int> ();
			// The handlers record each value the events pass, so the lists hold every change in
			// order.
			sheet.OnLifeChange += lives.Add;
			sheet.OnGloryChange += glories.Add;

			Play (sheet, 0);
			Assert.Equal (new object[] { 15, "hammer", true, true }, new object[] { sheet.Gold, sheet.SecondWeapon, sheet.Strength, sheet.IsAssembleSquadsShown });

			// Chooses 0, continues, then chooses 1 from the next set of choices.
			Play (sheet, 0, 1);
			Assert.Equal (new object[] { 3, false, true, true, false }, new object[] { sheet.Bears, sheet.IsAssembleSquadsShown, sheet.IsBattle, sheet.IsReplayBattle, sheet.IsMapShown });

			Play (sheet, 0);
			Assert.Equal (new object[] { 15, 6, false, false, true }, new object[] { sheet.MaxGlory, sheet.NorthblazeKnights, sheet.IsBattle, sheet.IsReplayBattle, sheet.IsMapShown });

			Play (sheet, 1, 0, 0, 1);
			Assert.Equal (new object[] { 5, true, true, 10 }, new object[] { sheet.Gold, sheet.HasFleet, sheet.HasSiegeMachines, sheet.OakleafArchers });
			// Glory changed twice, to 5 and then 7, and life once, to 14, over all the choices
			// above.
			Assert.Equal (new[] { 5, 7 }, glories);
			Assert.Equal (new[] { 14 }, lives);
			// The ink list prints its item names joined by ", ".
			Assert.Equal ("coalhorn, oakleaf, northblaze", sheet.BattleLocation.ToString ());

			// An empty ink list gives an empty string, not an error.
			sheet.Story.variablesState ["BattleLocation"] = new InkList ();
			Assert.Equal (string.Empty, sheet.BattleLocation.ToString ());
		}

		[Fact]
		public void CheckpointIsSavedAndPlayedFrom () {
			CharacterSheetController sheet = StartGame ();
			// A fresh game has no valid checkpoint yet; the first choice raises the event exactly
			// once.
			Assert.False (sheet.isValidCheckpoint ());
			int reached = 0;
			sheet.OnCheckpointReached += () => reached++;

			Play (sheet, 0);
			Assert.Equal (1, reached);

			// A second sheet starts from the saved checkpoint without InitStory and has the gold
			// and weapon held after the first choice.
			CharacterSheetController restarted = Program.LoadCharacterSheet ();
			restarted.CheckPointStory ();
			Assert.Equal (new object[] { 15, "hammer" }, new object[] { restarted.Gold, restarted.SecondWeapon });
			Assert.Equal ("Call the bears and the deer", restarted.Story.currentChoices [0].text);
		}

		[Fact]
		public void ResumeRestoresTheSavedStoryUnlessABattleIsDebugged () {
			CharacterSheetController sheet = StartGame ();
			Play (sheet, 0, 0);
			// The story state is saved by hand here; RESUME_GAME then makes StartGame load it.
			LocalStorage.storyState = sheet.Story.state.ToJson ();
			MonoSingleton<Main>.Instance.CurrentState = GameState.RESUME_GAME;

			CharacterSheetController resumed = StartGame ();
			Assert.Equal (new object[] { 15, 3, "hammer", true }, new object[] { resumed.Gold, resumed.Bears, resumed.SecondWeapon, resumed.Strength });
			Assert.Equal ("March on the Oakleaf forest", resumed.Story.currentChoices [0].text);

			// With battle debug on, the saved story is ignored and the starting gold and bears
			// come back.
			Program.Awake (new BattleController { isBattleDebug = true });
			CharacterSheetController battle = StartGame ();
			Assert.Equal (new object[] { 10, 0 }, new object[] { battle.Gold, battle.Bears });
		}

		[Fact]
		public void AchievementsAreSavedAtOnceAndRestoredIntoANewGame () {
			Play (StartGame (), 0);
			// The achievement is in storage straight after the choice, with no separate save call.
			Assert.Contains ("\"ACH_OFFHAND_HAMMER\":true", LocalStorage.achievementsJSON);

			CharacterSheetController next = StartGame ();
			Assert.True (next.Achievements.ACH_OFFHAND_HAMMER);
			// A true achievement reaches the story as the number 1.
			Assert.Equal (1, next.Story.variablesState ["ach_offhand_hammer"]);

			// When storage holds nothing or an empty object, a flag set on the sheet before
			// InitStory does not reach the story.
			foreach (string saved in new[] { string.Empty, "{}" }) {
				LocalStorage.achievementsJSON = saved;
				CharacterSheetController sheet = Program.LoadCharacterSheet ();
				sheet.Achievements.ACH_TROOPS = true;
				sheet.InitStory ();
				Assert.Equal (0, sheet.Story.variablesState ["ach_troops"]);
			}
		}

		[Fact]
		public void DebugStartPutsTheInspectorValuesIntoTheStory () {
			CharacterSheetController sheet = Program.LoadCharacterSheet ();
			// In debug mode InitStory writes the values set below into the story variables and
			// starts at CurrentKnotPath.
			sheet.isDebug = true;
			sheet.Gold = 50;
			sheet.Life = 7;
			sheet.Bears = 2;
			sheet.Agility = true;
			sheet.SecondWeapon = "sword";
			sheet.HasFleet = true;
			sheet.HasSiegeMachines = true;
			sheet.CurrentKnotPath = "harbour";
			sheet.InitStory ();

			VariablesState story = sheet.Story.variablesState;
			// Skills keeps the starting insight and adds agility, and _isDebug reads 0.
			Assert.Equal (new object[] { 50, 7, 2, "sword", "insight, agility", 0 }, new[] { story ["money"], story ["life"], story ["bears"], story ["secondWeapon"], story ["Skills"].ToString (), story ["_isDebug"] });
			Assert.True (((InkList)story ["codewords"]).ContainsItemNamed ("fleet"));
			Assert.True (((InkList)story ["victoryState"]).ContainsItemNamed ("coalhornVictory"));
			Assert.StartsWith ("Captain Bella", sheet.Story.Continue ());
		}

		[Fact]
		public void MetaListAcceptsOnlyItsTags () {
			CharacterSheetController sheet = Program.LoadCharacterSheet ();

			Assert.True (sheet.isTagInMetaList ("glory"));
			Assert.False (sheet.isTagInMetaList ("weather"));
		}

		[Fact]
		public void TotalTroopsIsTheStorysSum () {
			CharacterSheetController sheet = StartGame ();
			for (int i = 0; i < troops.Length; i++) {
				sheet.Story.variablesState [troops [i]] = i + 1;
			}

			// 1 + 2 + … + 10 = 55.
			Assert.Equal (55, sheet.GetTotalTroops ());
		}

		// Each rule is false in a new game, and true by its troop count or by its story condition alone.
		[Fact]
		public void ArmyAndSquadsAreAvailableByTroopsOrByTheStory () {
			// Each rule is wrapped as a function so that the same loops can test every rule.
			Func<CharacterSheetController, bool> army = s => s.IsArmyAssembled ();
			Func<CharacterSheetController, bool> riders = s => s.isRiderSquadAvailable ();
			Func<CharacterSheetController, bool> bloodpledge = s => s.isBloodpledgeSquadAvailable ();
			Func<CharacterSheetController, bool> knights = s => s.isNorthblazeKnightsSquadAvailable ();
			Func<CharacterSheetController, bool> oakleaf = s => s.isOakleafSquadAvailable ();
			Func<CharacterSheetController, bool> dark = s => s.isDarkRegimentSquadAvailable ();
			Func<CharacterSheetController, bool> outremer = s => s.isOutremerianSquadAvailable ();
			Func<CharacterSheetController, bool>[] byTroop = { army, army, army, army, bloodpledge, riders, oakleaf, knights, dark, outremer };
			var byStory = new (Func<CharacterSheetController, bool> rule, string path)[] {
				(army, "troops.done"), (knights, "victory_northblaze"), (oakleaf, "VictoryBattleOakleaf.self_control_fail"),
				(dark, "the_dark_regiments"), (outremer, "VictoryBattleHoneyValley"), (outremer, "VictoryBattleOutremer")
			};

			for (int i = 0; i < troops.Length; i++) {
				CharacterSheetController sheet = StartGame ();
				Assert.False (byTroop [i] (sheet));
				// A single troop of the matching kind is enough to turn the rule on.
				sheet.Story.variablesState [troops [i]] = 1;
				Assert.True (byTroop [i] (sheet), troops [i]);
			}
			foreach (var (rule, path) in byStory) {
				CharacterSheetController sheet = StartGame ();
				Assert.False (rule (sheet));
				sheet.Story.ChoosePathString (path);
				Play (sheet);
				// Zeroing every troop after the story path shows that the story condition alone
				// makes the rule true.
				foreach (string troop in troops) {
					sheet.Story.variablesState [troop] = 0;
				}
				Assert.True (rule (sheet), path);
			}
			CharacterSheetController spared = StartGame ();
			spared.Story.ChoosePathString ("VictoryBattleOakleaf");
			// Taking choice 0 at this knot leaves the oakleaf squad unavailable, unlike the
			// self_control_fail path.
			Play (spared, 0);
			Assert.False (oakleaf (spared));
			foreach (var (rule, victory) in new[] { (riders, "horseLordsVictory"), (bloodpledge, "bloodpledgeVictory") }) {
				CharacterSheetController sheet = StartGame ();
				Assert.False (rule (sheet));
				((InkList)sheet.Story.variablesState ["victoryState"]).AddItem (victory);
				Assert.True (rule (sheet), victory);
			}
		}

		[Fact]
		public void StoryEndsWhenNoChoiceIsLeft () {
			CharacterSheetController sheet = StartGame ();
			Play (sheet);
			Assert.False (sheet.IsEndOfStory ());

			// The opening text alone is not the end; these four choices lead to a point with no
			// choices left.
			Play (sheet, 0, 0, 4, 1);
			Assert.True (sheet.IsEndOfStory ());
		}
	}
}
