/*
 * Keeps a Unity-side mirror of an Ink story's character, army and achievement variables and runs
 * the story's startup and save flow. Awake builds the Story from a JSON text asset. InitStory or
 * CheckPointStory then reads view flags from the fresh story, may push debug values or restore
 * saved state from LocalStorage, registers variable observers, and copies the story's current
 * values into the C# properties. From then on the observers keep the properties in step whenever
 * the Ink script changes a watched variable. They raise life and glory events, save a checkpoint
 * when the script sets its checkpoint flag, and write achievements to LocalStorage as soon as one
 * turns on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Ink.Runtime;
using UnityEngine.SceneManagement;

namespace EvlaLor {
	/// <summary>
	/// A scene component that other code reaches through the static Instance field; it owns the one
	/// Story object that every method below reads or writes.
	/// </summary>
	public class CharacterSheetController : MonoBehaviour {

		/// <summary>
		/// Assigned in Awake, so it is null until this component has awoken in the loaded scene.
		/// </summary>
		public static CharacterSheetController Instance;

		/// <summary>
		/// Knot name that SetDebugValues jumps to unless another path was set on _currentKnotPath
		/// in the Inspector.
		/// </summary>
		public const string PROLOGUE = "prologue";

		/// <summary>
		/// Compiled Ink story in JSON form, assigned in the Inspector; Awake reads its text, so it
		/// must be set before the object wakes.
		/// </summary>
		[SerializeField]
		private TextAsset inkJSONAsset;

		/// <summary>
		/// Created in Awake and not replaced anywhere in this class; the observers, loads and saves
		/// all act on this instance.
		/// </summary>
		private Story _story;

		public Story Story {
			get {
				return _story;
			}
		}

		/// <summary>
		/// Serialized so the Inspector can seed a value for the debug path; SetDebugValues writes a
		/// nonzero Gold into the Ink variable money.
		/// </summary>
		[SerializeField]
		private int _gold;

		public int Gold {
			get { return _gold; }
			set {
				_gold = value;
			}
		}

		[SerializeField]
		private int _life;

		public int Life {
			get {
				return _life;
			}
			set {
				_life = value;
				// The null check skips the call when nothing has subscribed; the event fires on
				// every assignment, even when the value is unchanged.
				if (OnLifeChange != null)
					OnLifeChange (_life);

			}
		}

		/// <summary>
		/// Has no change event, unlike Life and Glory; listeners that need the maximum read it
		/// while handling OnLifeChange.
		/// </summary>
		[SerializeField]
		private int _maxLife;

		public int MaxLife {
			get {
				return _maxLife;
			}
			set {
				_maxLife = value;
			}
		}

		[SerializeField]
		private int _glory;

		public int Glory {
			get {
				return _glory;
			}
			set {
				_glory = value;
				// Same notify-on-every-assignment rule as Life, using OnGloryChange.
				if (OnGloryChange != null)
					OnGloryChange (_glory);
			}
		}

		[SerializeField]
		private int _maxGlory;

		public int MaxGlory {
			get {
				return _maxGlory;
			}
			set {
				_maxGlory = value;
			}
		}

		/// <summary>
		/// Skill flags set to true from the Ink list Skills by SetInitialUIValues and the Skills
		/// observer; in debug mode each true flag adds its item to Skills. Nothing in this class
		/// sets them back to false.
		/// </summary>
		public bool Strength = false;

		public bool Agility = false;

		public bool Science = false;

		public bool Speech = false;

		public bool Self_control = false;

		public bool Insight = false;

		/// <summary>
		/// Starts as an empty list of its own and is replaced by the story's Skills list once
		/// SetInitialStoryValue or SetInitialUIValues has run.
		/// </summary>
		private InkList _skills = new InkList ();

		public InkList Skills {
			get {
				return _skills;
			}
			set {
				_skills = value;
			}
		}

		/// <summary>
		/// Copied from the Ink variable secondWeapon; in debug mode a non-empty value is written
		/// back into the story.
		/// </summary>
		[SerializeField]
		private string _secondWeapon;

		public string SecondWeapon {
			get { return _secondWeapon; }
			set {
				_secondWeapon = value;
			}
		}

		/// <summary>
		/// Troop counts, each mirrored from an Ink integer with a matching snake_case name, such as
		/// DarkRegiments from dark_regiments and Outremerians from outremerers. A zero in the
		/// Inspector means SetDebugValues leaves the story's value alone.
		/// </summary>
		[SerializeField]
		private int _bears;

		public int Bears {
			get {
				return _bears;
			}
			set {
				_bears = value;
			}
		}

		[SerializeField]
		private int _wolves;

		public int Wolves {
			get {
				return _wolves;
			}
			set {
				_wolves = value;
			}
		}

		[SerializeField]
		private int _deer;

		public int Deer {
			get {
				return _deer;
			}
			set {
				_deer = value;
			}
		}

		[SerializeField]
		private int _foxes;

		public int Foxes {
			get {
				return _foxes;
			}
			set {
				_foxes = value;
			}
		}

		[SerializeField]
		private int _bloodpledgeSpearmen;

		public int BloodpledgeSpearmen {
			get {
				return _bloodpledgeSpearmen;
			}
			set {
				_bloodpledgeSpearmen = value;
			}
		}

		[SerializeField]
		private int _steppeRiders;

		public int SteppeRiders {
			get {
				return _steppeRiders;
			}
			set {
				_steppeRiders = value;
			}
		}

		[SerializeField]
		private int _oakleafArchers;

		public int OakleafArchers {
			get {
				return _oakleafArchers;
			}
			set {
				_oakleafArchers = value;
			}
		}

		[SerializeField]
		private int _northblazeKnights;

		public int NorthblazeKnights {
			get {
				return _northblazeKnights;
			}
			set {
				_northblazeKnights = value;
			}
		}

		[SerializeField]
		private int _darkRegiments;

		public int DarkRegiments {
			get {
				return _darkRegiments;
			}
			set {
				_darkRegiments = value;
			}
		}

		[SerializeField]
		private int _outremerians;

		public int Outremerians {
			get {
				return _outremerians;
			}
			set {
				_outremerians = value;
			}
		}

		/// <summary>
		/// True when the Ink list codewords holds an item named fleet; in debug mode a true value
		/// adds that item to the story's list.
		/// </summary>
		[SerializeField]
		private bool _hasFleet;

		public bool HasFleet {
			get {
				return _hasFleet;
			}
			set {
				_hasFleet = value;
			}
		}

		/// <summary>
		/// Mirrors whether the Ink list victoryState holds coalhornVictory; in debug mode a true
		/// value adds that item.
		/// </summary>
		[SerializeField]
		private bool _hasSiegeMachines;

		public bool HasSiegeMachines {
			get {
				return _hasSiegeMachines;
			}
			set {
				_hasSiegeMachines = value;
			}
		}

		/// <summary>
		/// Passed to ChoosePathString in SetDebugValues, which is the only place this class uses
		/// it.
		/// </summary>
		[SerializeField]
		private String _currentKnotPath = PROLOGUE;

		public String CurrentKnotPath {
			get {
				return _currentKnotPath;
			}
			set {
				_currentKnotPath = value;
			}
		}

		/// <summary>
		/// Set by SetStoryState from the Ink string StoryState. The field shares its name with its
		/// enum type, and C# resolves StoryState.MAP inside this class to the enum member.
		/// </summary>
		private StoryState StoryState = StoryState.STORY;

		/// <summary>
		/// View flags converted from Ink integers, where 1 means true and any other value false.
		/// </summary>
		private bool _isMapShown;

		public bool IsMapShown {
			get {
				return _isMapShown;
			}
			set {
				_isMapShown = value;
			}
		}

		private bool _isAssembleSquadsShown;

		public bool IsAssembleSquadsShown {
			get {
				return _isAssembleSquadsShown;
			}
			set {
				_isAssembleSquadsShown = value;
			}
		}

		private bool _isBattle;

		public bool IsBattle {
			get {
				return _isBattle;
			}
			set {
				_isBattle = value;
			}
		}

		/// <summary>
		/// Only its observer sets this; SetInitialStoryValue does not read _isReplayBattle, so it
		/// stays false until the script changes it after observers are registered.
		/// </summary>
		private bool _isReplayBattle;

		public bool IsReplayBattle {
			get {
				return _isReplayBattle;
			}
			set {
				_isReplayBattle = value;
			}
		}

		/// <summary>
		/// When true, InitStory calls SetDebugValues, which writes the Inspector values into the
		/// story and jumps to CurrentKnotPath.
		/// </summary>
		[Header ("Game vars for test purposes (editor only)")]
		public bool isDebug = false;

		public delegate void OnLifeChangeDelegate (int newVal);

		/// <summary>
		/// Raised by the Life setter; a subscriber must attach before SetInitialUIValues runs to
		/// receive the starting life.
		/// </summary>
		public event OnLifeChangeDelegate OnLifeChange;

		public delegate void OnGloryChangeDelegate (int newVal);

		/// <summary>
		/// Raised by the Glory setter, with the same timing rule as OnLifeChange.
		/// </summary>
		public event OnGloryChangeDelegate OnGloryChange;

		/// <summary>
		/// Serialized through JsonUtility into LocalStorage.achievementsJSON. SetAchievementValues
		/// overwrites this same instance in place rather than creating a new one.
		/// </summary>
		public Achievement Achievements = new Achievement ();

		public delegate void OnCheckpointReachedDelegate ();

		/// <summary>
		/// Raised only after the story state has been written to LocalStorage.checkpointState, so
		/// handlers can rely on the checkpoint being stored.
		/// </summary>
		public event OnCheckpointReachedDelegate OnCheckpointReached;

		/// <summary>
		/// Holds the Ink list BattleLocation; the observer replaces it with the story's list and
		/// then adds each listed name to it.
		/// </summary>
		private InkList _battleLocations = new InkList ();

		public InkList BattleLocation {
			get {
				return _battleLocations;
			}
			set {
				_battleLocations = value;
			}
		}

		/// <summary>
		/// Registers the singleton and builds the Story; InitStory and CheckPointStory assume
		/// _story exists, so they must run after this.
		/// </summary>
		private void Awake () {
			Instance = this;
			if (Instance == null) {
				Instance = this;
			} else if (Instance != this) {
				Destroy (gameObject);
			}

			// Builds a fresh Story from the asset text; any saved progress is applied later by the
			// LocalStorage loads in InitStory or CheckPointStory.
			_story = new Story (inkJSONAsset.text);
		}

		/// <summary>
		/// Registers one callback per watched Ink variable. The callbacks run when the script
		/// changes a value, not at registration, which is why InitStory and CheckPointStory follow
		/// this with SetInitialUIValues. The numeric callbacks unbox with (int), so a watched
		/// variable that holds a non-integer throws InvalidCastException.
		/// </summary>
		public void SetVarObservers () {
			_story.ObserveVariable ("StoryState", (string varName, object newValue) => {
				// Any string other than map, story or battle falls back to STORY inside
				// SetStoryState.
				SetStoryState (newValue.ToString ());
			});

			_story.ObserveVariable ("_isMapShown", (string varName, object newValue) => {
				// The script stores these flags as integers, so 1 maps to true and 0 or 2 both map
				// to false.
				IsMapShown = ((int)newValue == 1) ? true : false;
			});

			_story.ObserveVariable ("_isCheckPointReached", (string varName, object newValue) => {

				bool isCheckPointReached = ((int)newValue == 1) ? true : false;

				// Only a value of 1 saves; a change to 0 is ignored.
				if (isCheckPointReached) {

					Debug.Log ("Checkpoint Saved.");

					// The state is saved before the event fires, so handlers already find the new
					// checkpoint in LocalStorage.
					SaveCheckPoint ();

					if (OnCheckpointReached != null) {
						OnCheckpointReached ();
					}
				}
			});

			_story.ObserveVariable ("_isAssembleSquadsShown", (string varName, object newValue) => {
				IsAssembleSquadsShown = ((int)newValue == 1) ? true : false;
			});

			_story.ObserveVariable ("_isBattle", (string varName, object newValue) => {
				IsBattle = ((int)newValue == 1) ? true : false;
			});

			_story.ObserveVariable ("_isReplayBattle", (string varName, object newValue) => {
				IsReplayBattle = ((int)newValue == 1) ? true : false;
			});


			_story.ObserveVariable ("money", (string varName, object newValue) => {
				// The Ink variable money maps to Gold; each numeric observer below copies one Ink
				// integer into its matching property.
				Gold = (int)newValue;
			});
			_story.ObserveVariable ("maxLife", (string varName, object newValue) => {
				MaxLife = (int)newValue;
			});
			_story.ObserveVariable ("life", (string varName, object newValue) => {
				// Going through the Life setter means every change the script makes raises
				// OnLifeChange.
				Life = (int)newValue;
			});
			_story.ObserveVariable ("maxGlory", (string varName, object newValue) => {
				MaxGlory = (int)newValue;
			});
			_story.ObserveVariable ("glory", (string varName, object newValue) => {
				Glory = (int)newValue;
			});

			_story.ObserveVariable ("bears", (string varName, object newValue) => {
				Bears = (int)newValue;
			});
			_story.ObserveVariable ("wolves", (string varName, object newValue) => {
				Wolves = (int)newValue;
			});
			_story.ObserveVariable ("deer", (string varName, object newValue) => {
				Deer = (int)newValue;
			});
			_story.ObserveVariable ("foxes", (string varName, object newValue) => {
				Foxes = (int)newValue;
			});
			_story.ObserveVariable ("bloodpledge_spearmen", (string varName, object newValue) => {
				BloodpledgeSpearmen = (int)newValue;
			});
			_story.ObserveVariable ("steppe_riders", (string varName, object newValue) => {
				SteppeRiders = (int)newValue;
			});
			_story.ObserveVariable ("oakleaf_archers", (string varName, object newValue) => {
				OakleafArchers = (int)newValue;
			});
			_story.ObserveVariable ("northblaze_knights", (string varName, object newValue) => {
				NorthblazeKnights = (int)newValue;
			});
			_story.ObserveVariable ("dark_regiments", (string varName, object newValue) => {
				DarkRegiments = (int)newValue;
			});
			// The Ink name is outremerers, while the property is Outremerians.
			_story.ObserveVariable ("outremerers", (string varName, object newValue) => {
				Outremerians = (int)newValue;
			});

			_story.ObserveVariable ("secondWeapon", (string varName, object newValue) => {
				// ToString turns the Ink value into the plain string kept in SecondWeapon.
				SecondWeapon = newValue.ToString ();
			});

			// Codewords observer (for victories)
			_story.ObserveVariable ("codewords", (string varName, object newValue) => {
				InkList codewords = (InkList)newValue;
				
				// Only the fleet item matters here; other codewords are ignored.
				HasFleet = codewords.ContainsItemNamed ("fleet");
			});
			_story.ObserveVariable ("victoryState", (string varName, object newValue) => {
				InkList victory_state_codewords = (InkList)newValue;

				// Siege machines depend only on the coalhornVictory item in the victory list.
				HasSiegeMachines = victory_state_codewords.ContainsItemNamed ("coalhornVictory");
			});

			_story.ObserveVariable ("Skills", (string varName, object newValue) => {
				Skills = (InkList)newValue;
				// The list's ToString gives comma-separated item names, and removing spaces
				// normalizes each one. For example, "agility, strength" splits into "agility" and
				// " strength", and the second becomes "strength". Names not in the switch are
				// skipped, and a flag that is already true stays true when its skill leaves the
				// list.
				String[] allSkills = newValue.ToString ().Split (',');

				foreach (String skill in allSkills) {
					String newSkill = skill.Replace (" ", string.Empty);
					switch (newSkill) {
						case "strength":
							Strength = true;
							break;
						case "agility":
							Agility = true;
							break;
						case "science":
							Science = true;
							break;
						case "speech":
							Speech = true;
							break;
						case "self_control":
							Self_control = true;
							break;
						case "insight":
							Insight = true;
							break;
						default:
							break;
					}
				}
			});

			_story.ObserveVariable ("BattleLocation", (string varName, object newValue) => {
				BattleLocation = (InkList)newValue;
				// RemoveEmptyEntries drops blanks, so an empty list yields no names; each
				// space-stripped name is then added to the list just stored in BattleLocation.
				String[] allBattleLocations = newValue.ToString ().Split (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

				foreach (String location in allBattleLocations) {
					String newLocation = location.Replace (" ", string.Empty);
					BattleLocation.AddItem (newLocation);
				}
			});

			// Achievement observers

			// Dark Regiments
			_story.ObserveVariable ("ach_dark_regiments", (string varName, object newValue) => {
				// Every achievement observer follows this pattern: copy the 1/0 flag into
				// Achievements and, when it turns on, write the whole set to LocalStorage at once.
				// A value of 0 clears the flag in memory but triggers no write.
				Achievements.ACH_DARK_REGIMENTS = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}

			});

			// Oakleaf Archers
			_story.ObserveVariable ("ach_oakleaf", (string varName, object newValue) => {
				Achievements.ACH_OAKLEAF = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Archer's lair
			_story.ObserveVariable ("ach_defeat_ikarion", (string varName, object newValue) => {
				Achievements.ACH_DEFEAT_IKARION = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Offhand weapon sword
			_story.ObserveVariable ("ach_offhand_sword", (string varName, object newValue) => {
				Achievements.ACH_OFFHAND_SWORD = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Offhand weapon hammer
			_story.ObserveVariable ("ach_offhand_hammer", (string varName, object newValue) => {
				Achievements.ACH_OFFHAND_HAMMER = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Offhand weapon dagger
			_story.ObserveVariable ("ach_offhand_dagger", (string varName, object newValue) => {
				Achievements.ACH_OFFHAND_DAGGER = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Fleet Bella
			_story.ObserveVariable ("ach_fleet_bella", (string varName, object newValue) => {
				Achievements.ACH_FLEET_BELLA = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Fleet Slaves
			_story.ObserveVariable ("ach_fleet_slaves", (string varName, object newValue) => {
				Achievements.ACH_FLEET_SLAVES = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Fleet Corsairs
			_story.ObserveVariable ("ach_fleet_corsairs", (string varName, object newValue) => {
				Achievements.ACH_FLEET_CORSAIRS = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// The Executor aka Walther's business
			_story.ObserveVariable ("ach_executor", (string varName, object newValue) => {
				Achievements.ACH_EXECUTOR = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Untouchable aka Strength 100%
			_story.ObserveVariable ("ach_untouchable", (string varName, object newValue) => {
				Achievements.ACH_UNTOUCHABLE = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Fire trap in Northblaze
			_story.ObserveVariable ("ach_fire_trap", (string varName, object newValue) => {
				Achievements.ACH_FIRE_TRAP = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Diplomacy Northblaze
			_story.ObserveVariable ("ach_diplomacy", (string varName, object newValue) => {
				Achievements.ACH_DIPLOMACY = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Big stick Northblaze
			_story.ObserveVariable ("ach_big_stick", (string varName, object newValue) => {
				Achievements.ACH_BIG_STICK = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Warlord Achievement
			_story.ObserveVariable ("ach_warlord", (string varName, object newValue) => {
				Achievements.ACH_WARLORD = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Noble Savage Achievement
			_story.ObserveVariable ("ach_noble_savage", (string varName, object newValue) => {
				Achievements.ACH_NOBLE_SAVAGE = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Paragon Achievement
			_story.ObserveVariable ("ach_paragon", (string varName, object newValue) => {
				Achievements.ACH_PARAGON = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Strength achievement
			_story.ObserveVariable ("ach_skill_strength", (string varName, object newValue) => {
				Achievements.ACH_SKILL_STRENGTH = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Agility achievement
			_story.ObserveVariable ("ach_skill_agility", (string varName, object newValue) => {
				Achievements.ACH_SKILL_AGILITY = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Speech achievement
			_story.ObserveVariable ("ach_skill_speech", (string varName, object newValue) => {
				Achievements.ACH_SKILL_SPEECH = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Science achievement
			_story.ObserveVariable ("ach_skill_science", (string varName, object newValue) => {
				Achievements.ACH_SKILL_SCIENCE = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Insight achievement
			_story.ObserveVariable ("ach_skill_insight", (string varName, object newValue) => {
				Achievements.ACH_SKILL_INSIGHT = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Self control achievement
			_story.ObserveVariable ("ach_skill_self_control", (string varName, object newValue) => {
				Achievements.ACH_SKILL_SELF_CONTROL = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Troops achievement
			_story.ObserveVariable ("ach_troops", (string varName, object newValue) => {
				Achievements.ACH_TROOPS = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Outremer Barazei
			_story.ObserveVariable ("ach_outremer_barazei", (string varName, object newValue) => {
				Achievements.ACH_OUTREMER_BARAZEI = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Outremer Zin
			_story.ObserveVariable ("ach_outremer_zin", (string varName, object newValue) => {
				Achievements.ACH_OUTREMER_ZIN = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Coalhorn Pitmen
			_story.ObserveVariable ("ach_coalhorn_pitmen", (string varName, object newValue) => {
				Achievements.ACH_COALHORN_PITMEN = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Coalhorn Horned
			_story.ObserveVariable ("ach_coalhorn_horned", (string varName, object newValue) => {
				Achievements.ACH_COALHORN_HORNED = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});

			// Coalhorn Powder Keg
			_story.ObserveVariable ("ach_powder_keg", (string varName, object newValue) => {
				Achievements.ACH_POWDER_KEG = ((int)newValue == 1) ? true : false;

				if ((int)newValue == 1) {
					// We need to save current achievements inmediatly
					LocalStorage.achievementsJSON = SerializeAchievements (Achievements);
				}
			});
		}

		/// <summary>
		/// JsonUtility writes the serializable fields of Achievement; SetAchievementValues reads
		/// this same format back with FromJsonOverwrite.
		/// </summary>
		private String SerializeAchievements (Achievement achievements) {
			return JsonUtility.ToJson (achievements);
		}

		/// <summary>
		/// Maps the Ink string to the enum; for example "battle" gives BATTLE, while an unknown or
		/// empty string gives STORY.
		/// </summary>
		private void SetStoryState (string storyState) {
			switch (storyState) {
				case "map":
					StoryState = StoryState.MAP;
					break;
				case "story":
					StoryState = StoryState.STORY;
					break;
				case "battle":
					StoryState = StoryState.BATTLE;
					break;
				default:
					StoryState = StoryState.STORY;
					break;
			}
		}

		/// <summary>
		/// Checks a tag against a fixed allow-list: the stat names money, skill, life and glory,
		/// plus the achievement variable names observed above. Matching is exact and
		/// case-sensitive, and a null tag returns false. The list is rebuilt on every call.
		/// </summary>
		public Boolean isTagInMetaList (string tag) {
			List<string> validHashtags = new List<string> () {
				"money",
				"skill",
				"life",
				"glory",
				"ach_dark_regiments",
				"ach_oakleaf",
				"ach_defeat_ikarion",
				"ach_offhand_sword",
				"ach_offhand_hammer",
				"ach_offhand_dagger",
				"ach_fleet_bella",
				"ach_fleet_slaves",
				"ach_fleet_corsairs",
				"ach_executor",
				"ach_untouchable",
				"ach_fire_trap",
				"ach_diplomacy",
				"ach_big_stick",
				"ach_warlord",
				"ach_noble_savage",
				"ach_paragon",
				"ach_skill_strength",
				"ach_skill_agility",
				"ach_skill_speech",
				"ach_skill_science",
				"ach_skill_insight",
				"ach_skill_self_control",
				"ach_troops",
				"ach_outremer_barazei",
				"ach_outremer_zin",
				"ach_coalhorn_pitmen",
				"ach_coalhorn_horned",
				"ach_powder_keg"
			};

			if (validHashtags.Contains (tag)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Takes the first current choice's source path and keeps the text before the first dot;
		/// for example "camp.intro" gives "camp". With no choices it returns null, and a path with
		/// no dot makes IndexOf return -1 and Substring throw.
		/// </summary>
		private String GetCurrentKnot () {
			if (_story.currentChoices.Count > 0) {
				Choice choice = _story.currentChoices [0];
				return choice.sourcePath.Substring (0, choice.sourcePath.IndexOf ("."));
			}

			return null;
		}

		/// <summary>
		/// Copies the story's current values into the properties, because the observers only report
		/// later changes. Each cast assumes the Ink variable holds the matching type.
		/// </summary>
		public void SetInitialUIValues () {
			// Money
			Gold = (int)_story.variablesState ["money"];

			// Life
			MaxLife = (int)_story.variablesState ["maxLife"];
			// MaxLife is set before Life so that a listener reading MaxLife during OnLifeChange
			// sees the new maximum; the glory pair below uses the same order.
			Life = (int)_story.variablesState ["life"];

			// Glory
			MaxGlory = (int)_story.variablesState ["maxGlory"];
			Glory = (int)_story.variablesState ["glory"];

			// A direct string cast, so secondWeapon must hold a string in the Ink script.
			SecondWeapon = (string)_story.variablesState ["secondWeapon"];

			// Troops
			Bears = (int)_story.variablesState ["bears"];
			Wolves = (int)_story.variablesState ["wolves"];
			Deer = (int)_story.variablesState ["deer"];
			Foxes = (int)_story.variablesState ["foxes"];
			BloodpledgeSpearmen = (int)_story.variablesState ["bloodpledge_spearmen"];
			SteppeRiders = (int)_story.variablesState ["steppe_riders"];
			OakleafArchers = (int)_story.variablesState ["oakleaf_archers"];
			NorthblazeKnights = (int)_story.variablesState ["northblaze_knights"];
			DarkRegiments = (int)_story.variablesState ["dark_regiments"];
			Outremerians = (int)_story.variablesState ["outremerers"];

			Skills = (InkList)_story.variablesState ["Skills"];
			// Same space-stripping parse as the Skills observer, and it also only ever sets flags
			// to true.
			String[] allSkills = Skills.ToString ().Split (',');

			foreach (String skill in allSkills) {
				String newSkill = skill.Replace (" ", string.Empty);
				switch (newSkill) {
					case "strength":
						Strength = true;
						break;
					case "agility":
						Agility = true;
						break;
					case "science":
						Science = true;
						break;
					case "speech":
						Speech = true;
						break;
					case "self_control":
						Self_control = true;
						break;
					case "insight":
						Insight = true;
						break;
					default:
						break;
				}
			}

			// Codewords
			InkList codewords = (InkList)_story.variablesState ["codewords"];
			// Same rule as the codewords observer: only the fleet item sets HasFleet.
			HasFleet = codewords.ContainsItemNamed ("fleet");

			// Victory State
			InkList victory_state_codewords = (InkList)_story.variablesState ["victoryState"];
			HasSiegeMachines = victory_state_codewords.ContainsItemNamed ("coalhornVictory");

			// Takes the story's list as it is, without the name re-adding step that the
			// BattleLocation observer performs.
			BattleLocation = (InkList)_story.variablesState ["BattleLocation"];
		}

		/// <summary>
		/// Runs first in InitStory and CheckPointStory, before any saved state is loaded. The three
		/// view flags are read only here, and after this only their observers update them. Skills
		/// and BattleLocation are re-read later by SetInitialUIValues.
		/// </summary>
		public void SetInitialStoryValue () {
			Skills = (InkList)_story.variablesState ["Skills"];
			BattleLocation = (InkList)_story.variablesState ["BattleLocation"];

			IsMapShown = ((int)_story.variablesState ["_isMapShown"] == 1) ? true : false;
			IsAssembleSquadsShown = ((int)_story.variablesState ["_isAssembleSquadsShown"] == 1) ? true : false;
			IsBattle = ((int)_story.variablesState ["_isBattle"] == 1) ? true : false;
		}

		/// <summary>
		/// Restores previously saved achievements into Achievements and writes each one into the
		/// matching Ink variable, so the script sees achievements earned in earlier runs.
		/// </summary>
		public void SetAchievementValues () {
			// An empty string or "{}" means nothing worth restoring was saved, and the story keeps
			// its own achievement values.
			if (LocalStorage.achievementsJSON != string.Empty && LocalStorage.achievementsJSON != "{}") {
				JsonUtility.FromJsonOverwrite (LocalStorage.achievementsJSON, Achievements);
				_story.variablesState["ach_dark_regiments"] = Achievements.ACH_DARK_REGIMENTS;
				_story.variablesState["ach_oakleaf"] = Achievements.ACH_OAKLEAF;
				_story.variablesState["ach_defeat_ikarion"] = Achievements.ACH_DEFEAT_IKARION;
				_story.variablesState["ach_offhand_sword"] = Achievements.ACH_OFFHAND_SWORD;
				_story.variablesState["ach_offhand_hammer"] = Achievements.ACH_OFFHAND_HAMMER;
				_story.variablesState["ach_offhand_dagger"] = Achievements.ACH_OFFHAND_DAGGER;
				_story.variablesState["ach_fleet_bella"] = Achievements.ACH_FLEET_BELLA;
				_story.variablesState["ach_fleet_slaves"] = Achievements.ACH_FLEET_SLAVES;
				_story.variablesState["ach_fleet_corsairs"] = Achievements.ACH_FLEET_CORSAIRS;
				_story.variablesState["ach_executor"] = Achievements.ACH_EXECUTOR;
				_story.variablesState["ach_untouchable"] = Achievements.ACH_UNTOUCHABLE;
				_story.variablesState["ach_fire_trap"] = Achievements.ACH_FIRE_TRAP;
				_story.variablesState["ach_diplomacy"] = Achievements.ACH_DIPLOMACY;
				_story.variablesState["ach_big_stick"] = Achievements.ACH_BIG_STICK;
				_story.variablesState["ach_warlord"] = Achievements.ACH_WARLORD;
				_story.variablesState["ach_noble_savage"] = Achievements.ACH_NOBLE_SAVAGE;
				_story.variablesState["ach_paragon"] = Achievements.ACH_PARAGON;
				_story.variablesState["ach_skill_strength"] = Achievements.ACH_SKILL_STRENGTH;
				_story.variablesState["ach_skill_agility"] = Achievements.ACH_SKILL_AGILITY;
				_story.variablesState["ach_skill_speech"] = Achievements.ACH_SKILL_SPEECH;
				_story.variablesState["ach_skill_science"] = Achievements.ACH_SKILL_SCIENCE;
				_story.variablesState["ach_skill_insight"] = Achievements.ACH_SKILL_INSIGHT;
				_story.variablesState["ach_skill_self_control"] = Achievements.ACH_SKILL_SELF_CONTROL;
				_story.variablesState["ach_troops"] = Achievements.ACH_TROOPS;
				_story.variablesState["ach_outremer_barazei"] = Achievements.ACH_OUTREMER_BARAZEI;
				_story.variablesState["ach_outremer_zin"] = Achievements.ACH_OUTREMER_ZIN;
				_story.variablesState["ach_coalhorn_pitmen"] = Achievements.ACH_COALHORN_PITMEN;
				_story.variablesState["ach_coalhorn_horned"] = Achievements.ACH_COALHORN_HORNED;
				_story.variablesState["ach_powder_keg"] = Achievements.ACH_POWDER_KEG;
			}
		}

		/// <summary>
		/// Pushes Inspector values into the story for testing, then jumps to CurrentKnotPath. Zero,
		/// false or empty means keep the story's default, so a debug value of exactly 0 cannot be
		/// forced. InitStory calls this before SetVarObservers, so these writes reach the
		/// properties only through the later SetInitialUIValues.
		/// </summary>
		public void SetDebugValues () {
			// Money
			if (Gold != 0) {
				_story.variablesState ["money"] = Gold;
			}
			// Glory
			if (Glory != 0) {
				_story.variablesState ["glory"] = Glory;
			}
			if (MaxGlory != 0) {
				_story.variablesState ["maxGlory"] = MaxGlory;
			}
			// Life
			if (Life != 0) {
				_story.variablesState ["life"] = Life;
			}
			if (MaxLife != 0) {
				_story.variablesState ["maxLife"] = MaxLife;
			}
			// Skills
			if (Strength) {
				// Adds to the Skills list taken from the story in SetInitialStoryValue, keyed by
				// the item name the Ink list uses.
				Skills.AddItem ("strength");
			}
			if (Agility) {
				Skills.AddItem ("agility");
			}
			if (Science) {
				Skills.AddItem ("science");
			}
			if (Self_control) {
				Skills.AddItem ("self_control");
			}
			if (Speech) {
				Skills.AddItem ("speech");
			}
			if (Insight) {
				Skills.AddItem ("insight");
			}
			// The list is written back only when at least one flag is set, so with all flags false
			// the story's Skills stays untouched.
			if (Strength || Agility || Science || Speech || Self_control || Insight) {
				_story.variablesState ["Skills"] = Skills;
			}

			if (!String.IsNullOrEmpty (SecondWeapon)) {
				_story.variablesState ["secondWeapon"] = SecondWeapon;
			}
			// Troops
			if (Bears != 0) {
				_story.variablesState ["bears"] = Bears;
			}
			if (Wolves != 0) {
				_story.variablesState ["wolves"] = Wolves;
			}
			if (Deer != 0) {
				_story.variablesState ["deer"] = Deer;
			}
			if (Foxes != 0) {
				_story.variablesState ["foxes"] = Foxes;
			}
			if (BloodpledgeSpearmen != 0) {
				_story.variablesState ["bloodpledge_spearmen"] = BloodpledgeSpearmen;
			}
			if (SteppeRiders != 0) {
				_story.variablesState ["steppe_riders"] = SteppeRiders;
			}
			if (OakleafArchers != 0) {
				_story.variablesState ["oakleaf_archers"] = OakleafArchers;
			}
			if (NorthblazeKnights != 0) {
				_story.variablesState ["northblaze_knights"] = NorthblazeKnights;
			}
			if (DarkRegiments != 0) {
				_story.variablesState ["dark_regiments"] = DarkRegiments;
			}
			if (Outremerians != 0) {
				_story.variablesState ["outremerers"] = Outremerians;
			}

			// Fleet
			if (HasFleet) {
				// The fleet item is added to the list object read from the story's codewords
				// variable.
				InkList codewords = (InkList)_story.variablesState ["codewords"];
				codewords.AddItem ("fleet");
			}

			// Victory State
			if (HasSiegeMachines) {
				InkList victory_state_codewords = (InkList)_story.variablesState ["victoryState"];
				victory_state_codewords.AddItem ("coalhornVictory");
			}

			// The jump comes last, so the story starts at this knot with every debug value already
			// in place; the default target is PROLOGUE.
			_story.ChoosePathString (_currentKnotPath);
		}

		/// <summary>
		/// Asks the Ink function get_total_troops instead of summing the C# counts, so the script
		/// decides which troops count; the result is unboxed to int.
		/// </summary>
		public int GetTotalTroops () {
			return (int)_story.EvaluateFunction ("get_total_troops");
		}

		/// <summary>
		/// True once the story has visited troops.done or when any of bears, deer, foxes or wolves
		/// is positive; the other troop types are not checked here.
		/// </summary>
		public bool IsArmyAssembled () {
			if (_story.state.VisitCountAtPathString ("troops.done") > 0 ||
				Bears > 0 ||
				Deer > 0 ||
				Foxes > 0 ||
				Wolves > 0) {

				return true;
			}

			return false;
		}

		public bool isRiderSquadAvailable () {
			// Each squad check combines a story milestone with a count already held; for riders,
			// horseLordsVictory in victoryState or any SteppeRiders is enough.
			if (((InkList)_story.variablesState ["victoryState"]).ContainsItemNamed ("horseLordsVictory") ||
				SteppeRiders > 0) {
				return true;
			}

			return false;
		}

		public bool isBloodpledgeSquadAvailable () {

			// Available after bloodpledgeVictory is in victoryState or while any spearmen are
			// held.
			if (((InkList)_story.variablesState ["victoryState"]).ContainsItemNamed ("bloodpledgeVictory") ||
				BloodpledgeSpearmen > 0) {
				
				return true;
			}

			return false;
		}

		public bool isNorthblazeKnightsSquadAvailable () {
			// Uses the visit count of the victory_northblaze knot, so any visit at all unlocks the
			// knights.
			if (_story.state.VisitCountAtPathString ("victory_northblaze") > 0 ||
				NorthblazeKnights > 0) {

				return true;
			}

			return false;
		}

		public bool isOakleafSquadAvailable () {
			// Unlocked by one visit to the self_control_fail stitch of VictoryBattleOakleaf, or by
			// holding archers.
			if (_story.state.VisitCountAtPathString ("VictoryBattleOakleaf.self_control_fail") > 0||
				OakleafArchers > 0) {

				return true;
			}

			return false;
		}

		public bool isDarkRegimentSquadAvailable () {
			// Any visit to the_dark_regiments, or a positive count, makes the squad available.
			if (_story.state.VisitCountAtPathString ("the_dark_regiments") > 0 || DarkRegiments > 0) {
				return true;
			}

			return false;
		}

		public bool isOutremerianSquadAvailable () {
			// Either of two victory knots unlocks this squad, so a visit to
			// VictoryBattleHoneyValley or VictoryBattleOutremer is enough.
			if (_story.state.VisitCountAtPathString ("VictoryBattleHoneyValley") > 0 || _story.state.VisitCountAtPathString ("VictoryBattleOutremer") > 0 || Outremerians > 0) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Treats an empty currentChoices as the end; it reads the choices as they stand, so
		/// callers should check after continuing the story.
		/// </summary>
		public bool IsEndOfStory () {

			if (_story.currentChoices.Count > 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// The order matters: view flags are read from the fresh story, debug values go in, and a
		/// resume loads the saved story. Only then are the observers registered and the current
		/// values copied, so the UI shows the final state. Achievements are applied last, after the
		/// observers are in place.
		/// </summary>
		public void InitStory () {
			SetInitialStoryValue ();

			if (isDebug) {
				SetDebugValues ();
			}

			// On resume, the saved story is loaded unless a BattleController exists with
			// isBattleDebug set.
			if (MonoSingleton<Main>.Instance.CurrentState == GameState.RESUME_GAME) {

				if (BattleController.Instance != null) {
					if (!BattleController.Instance.isBattleDebug) {
						LoadStoryFromLocalStorage ();
					}
				} else {
					LoadStoryFromLocalStorage ();
				}



			}

			SetVarObservers ();
			SetInitialUIValues ();
			SetAchievementValues ();

			// Cleared after any load, so restored state cannot leave _isDebug on.
			_story.variablesState ["_isDebug"] = false;
		}

		/// <summary>
		/// Same setup as InitStory, but it restores from the checkpoint slot instead of the main
		/// save, applies no debug values and does not reload achievements.
		/// </summary>
		public void CheckPointStory () {
			SetInitialStoryValue ();

			LoadCheckPoint ();

			SetVarObservers ();
			SetInitialUIValues ();

			_story.variablesState ["_isDebug"] = false;
		}

		public bool isValidCheckpoint () {
			// Any non-empty string counts as valid; the JSON itself is only parsed later by
			// LoadJson.
			if (!LocalStorage.checkpointState.Equals (string.Empty)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Serializes the full story state, including variables and position, into
		/// LocalStorage.checkpointState, replacing any earlier checkpoint.
		/// </summary>
		void SaveCheckPoint () {
			if (_story != null) {
				LocalStorage.checkpointState = _story.state.ToJson();
			}
		}

		void LoadCheckPoint () {
			// Does nothing when no checkpoint was saved, so the story stays in the state Awake
			// created.
			if (isValidCheckpoint ()) {				
				_story.state.LoadJson (LocalStorage.checkpointState);
			}
		}

		public void LoadStoryFromLocalStorage () {
			// An empty storyState leaves the freshly created story as it is; otherwise LoadJson
			// replaces the whole state.
			if (!LocalStorage.storyState.Equals (string.Empty)) {
				_story.state.LoadJson (LocalStorage.storyState);
			}
		}

	}
}
