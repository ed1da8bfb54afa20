/*
 * One flag per achievement, each false until it is set. Program's sheet printout finds every
 * public field of this class by reflection, casts it to bool and lists the names of those that are
 * true. So any field added here must be a bool, and it then appears in that printout with no other
 * change.
 */
using System;

namespace EvlaLor {
	// The achievements unlocked so far, saved as JSON in LocalStorage.
	[Serializable]
	public class Achievement {
		public bool ACH_DARK_REGIMENTS;
		public bool ACH_OAKLEAF;
		public bool ACH_DEFEAT_IKARION;
		public bool ACH_OFFHAND_SWORD;
		public bool ACH_OFFHAND_HAMMER;
		public bool ACH_OFFHAND_DAGGER;
		public bool ACH_FLEET_BELLA;
		public bool ACH_FLEET_SLAVES;
		public bool ACH_FLEET_CORSAIRS;
		public bool ACH_EXECUTOR;
		public bool ACH_UNTOUCHABLE;
		public bool ACH_FIRE_TRAP;
		public bool ACH_DIPLOMACY;
		public bool ACH_BIG_STICK;
		public bool ACH_WARLORD;
		public bool ACH_NOBLE_SAVAGE;
		public bool ACH_PARAGON;
		public bool ACH_SKILL_STRENGTH;
		public bool ACH_SKILL_AGILITY;
		public bool ACH_SKILL_SPEECH;
		public bool ACH_SKILL_SCIENCE;
		public bool ACH_SKILL_INSIGHT;
		public bool ACH_SKILL_SELF_CONTROL;
		public bool ACH_TROOPS;
		public bool ACH_OUTREMER_BARAZEI;
		public bool ACH_OUTREMER_ZIN;
		public bool ACH_COALHORN_PITMEN;
		public bool ACH_COALHORN_HORNED;
		public bool ACH_POWDER_KEG;
	}
}
