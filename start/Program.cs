/*
 * Builds the scene's character sheet as Unity would, then plays its story in a console loop. The
 * first argument picks how the story starts: from a saved checkpoint, as a resumed game or as a
 * new one. Each turn continues the story up to its next choice point and prints the lines and the
 * sheet. It then stops if the story has ended, or reads a numbered choice and saves the story
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ink.Runtime;
using UnityEngine;

namespace EvlaLor {
	// The start: does Unity's part for the scene's character sheet, then plays the story on the console.
	public static class Program {
		// As Unity loads the scene object: its serialized story first, then its Awake.
		public static CharacterSheetController LoadCharacterSheet () {
			CharacterSheetController sheet = new CharacterSheetController ();
			// GetField gives null if this field is renamed or made public, and then this line
			// throws; story.json must sit in the program's base directory, or ReadAllText throws.
			typeof (CharacterSheetController).GetField ("inkJSONAsset", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (sheet, new TextAsset (File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "story.json"))));
			Awake (sheet);
			return sheet;
		}

		public static void Awake (MonoBehaviour component) {
			// Only a non-public instance Awake is found; a public Awake, or none at all, makes
			// GetMethod give null and the call throw.
			component.GetType ().GetMethod ("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (component, null);
		}

		public static void Main (string[] args) {
			CharacterSheetController sheet = LoadCharacterSheet ();
			// With no argument, or with any word but checkpoint or resume, a new game starts and
			// CurrentState keeps its default, NEW_GAME.
			string mode = args.Length > 0 ? args [0] : "new";

			if (mode == "checkpoint") {
				if (!sheet.isValidCheckpoint ()) {
					Console.WriteLine ("No checkpoint is saved.");
					return;
				}
				sheet.CheckPointStory ();
			} else {
				if (mode == "resume") {
					MonoSingleton<Main>.Instance.CurrentState = GameState.RESUME_GAME;
				}
				sheet.InitStory ();
			}

			// These handlers are attached only after the story has started, so any change made
			// while it starts is not printed.
			sheet.OnLifeChange += life => Console.WriteLine ("* Life is now " + life + ".");
			sheet.OnGloryChange += glory => Console.WriteLine ("* Glory is now " + glory + ".");
			sheet.OnCheckpointReached += () => Console.WriteLine ("* Checkpoint reached.");

			Story story = sheet.Story;
			while (true) {
				while (story.canContinue) {
					string line = story.Continue ().Trim ();
					// Only the tags of the line just continued that the sheet counts as meta tags
					// are shown after it.
					List<string> tags = story.currentTags.Where (sheet.isTagInMetaList).ToList ();
					Console.WriteLine (tags.Count > 0 ? line + "   [" + string.Join (", ", tags) + "]" : line);
				}
				PrintSheet (sheet);

				if (sheet.IsEndOfStory ()) {
					Console.WriteLine ("The end.");
					return;
				}

				List<Choice> choices = story.currentChoices;
				for (int i = 0; i < choices.Count; i++) {
					Console.WriteLine ((i + 1) + ". " + choices [i].text);
				}
				int choice;
				string answer;
				// Asks again on anything but a number in range, so with three choices, 0, 4 and x
				// are all refused; end of input ends the program without saving.
				do {
					Console.Write ("> ");
					answer = Console.ReadLine ();
					if (answer == null) {
						return;
					}
				} while (!int.TryParse (answer, out choice) || choice < 1 || choice > choices.Count);

				// The numbers shown start at 1, while ink's choice indexes start at 0.
				story.ChooseChoiceIndex (choice - 1);
				// The state is saved after every choice, before any of the text that the choice
				// leads to is continued.
				LocalStorage.storyState = story.state.ToJson ();
			}
		}

		static void PrintSheet (CharacterSheetController sheet) {
			string[] skills = { sheet.Strength ? "strength" : null, sheet.Agility ? "agility" : null, sheet.Science ? "science" : null,
				sheet.Speech ? "speech" : null, sheet.Self_control ? "self_control" : null, sheet.Insight ? "insight" : null };
			IEnumerable<string> achievements = typeof (Achievement).GetFields ().Where (field => (bool)field.GetValue (sheet.Achievements)).Select (field => field.Name);

			Console.WriteLine ();
			Console.WriteLine ("  Gold " + sheet.Gold + " | Life " + sheet.Life + "/" + sheet.MaxLife + " | Glory " + sheet.Glory + "/" + sheet.MaxGlory + " | Second weapon: " + sheet.SecondWeapon);
			Console.WriteLine ("  Skills: " + string.Join (", ", skills.Where (skill => skill != null)));
			Console.WriteLine ("  Troops: " + sheet.GetTotalTroops () + " | Fleet: " + (sheet.HasFleet ? "yes" : "no") + " | Siege machines: " + (sheet.HasSiegeMachines ? "yes" : "no"));
			if (sheet.IsAssembleSquadsShown) {
				Console.WriteLine ("  Army assembled: " + (sheet.IsArmyAssembled () ? "yes" : "no") + " | Squads available: "
					+ string.Join (", ", new[] {
						sheet.isRiderSquadAvailable () ? "steppe riders" : null,
						sheet.isBloodpledgeSquadAvailable () ? "bloodpledge spearmen" : null,
						sheet.isNorthblazeKnightsSquadAvailable () ? "northblaze knights" : null,
						sheet.isOakleafSquadAvailable () ? "oakleaf archers" : null,
						sheet.isDarkRegimentSquadAvailable () ? "dark regiments" : null,
						sheet.isOutremerianSquadAvailable () ? "outremerians" : null
					}.Where (squad => squad != null)));
			}
			Console.WriteLine ("  Achievements: " + string.Join (", ", achievements));
			Console.WriteLine ();
		}
	}
}
