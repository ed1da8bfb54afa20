// Evla Lor: the story that the character sheet follows. Flags and achievements are 0 or 1.
VAR StoryState = "story"
VAR _isMapShown = 0
VAR _isCheckPointReached = 0
VAR _isAssembleSquadsShown = 0
VAR _isBattle = 0
VAR _isReplayBattle = 0
VAR _isDebug = 0

VAR money = 10
VAR maxLife = 20
VAR life = 20
VAR maxGlory = 10
VAR glory = 1
VAR secondWeapon = "none"

VAR bears = 0
VAR wolves = 0
VAR deer = 0
VAR foxes = 0
VAR bloodpledge_spearmen = 0
VAR steppe_riders = 0
VAR oakleaf_archers = 0
VAR northblaze_knights = 0
VAR dark_regiments = 0
VAR outremerers = 0

VAR ach_dark_regiments = 0
VAR ach_oakleaf = 0
VAR ach_defeat_ikarion = 0
VAR ach_offhand_sword = 0
VAR ach_offhand_hammer = 0
VAR ach_offhand_dagger = 0
VAR ach_fleet_bella = 0
VAR ach_fleet_slaves = 0
VAR ach_fleet_corsairs = 0
VAR ach_executor = 0
VAR ach_untouchable = 0
VAR ach_fire_trap = 0
VAR ach_diplomacy = 0
VAR ach_big_stick = 0
VAR ach_warlord = 0
VAR ach_noble_savage = 0
VAR ach_paragon = 0
VAR ach_skill_strength = 0
VAR ach_skill_agility = 0
VAR ach_skill_speech = 0
VAR ach_skill_science = 0
VAR ach_skill_insight = 0
VAR ach_skill_self_control = 0
VAR ach_troops = 0
VAR ach_outremer_barazei = 0
VAR ach_outremer_zin = 0
VAR ach_coalhorn_pitmen = 0
VAR ach_coalhorn_horned = 0
VAR ach_powder_keg = 0

LIST Skills = strength, (insight), agility, science, speech, self_control
LIST codewords = fleet, pitmen
LIST victoryState = coalhornVictory, horseLordsVictory, bloodpledgeVictory
LIST BattleLocation = (coalhorn), oakleaf, northblaze, honey_valley, outremer

-> prologue

=== function get_total_troops ===
~ return bears + wolves + deer + foxes + bloodpledge_spearmen + steppe_riders + oakleaf_archers + northblaze_knights + dark_regiments + outremerers

=== prologue ===
Smoke still rises over Coalhorn when Evla Lor comes home.
* [Take the smith's hammer]
	~ secondWeapon = "hammer"
	~ ach_offhand_hammer = 1
	~ Skills += strength
	You take the hammer from the cold forge. # ach_offhand_hammer # skill
* [Take the hunting dagger]
	~ secondWeapon = "dagger"
	~ ach_offhand_dagger = 1
	~ Skills += agility
	You take the dagger from the wall. # ach_offhand_dagger # skill
- ~ money += 5
~ codewords += pitmen
The pitmen give you five gold for the road. # money
~ _isCheckPointReached = 1
-> troops

=== troops ===
~ _isAssembleSquadsShown = 1
The beasts of the forest answer your horn.
* [Call the bears and the deer]
	~ bears = 3
	~ deer = 4
* [Call the wolves and the foxes]
	~ wolves = 5
	~ foxes = 2
- -> done
= done
~ _isAssembleSquadsShown = 0
Your army is assembled.
-> map

=== map ===
~ StoryState = "map"
~ _isMapShown = 1
~ _isBattle = 0
The map of the north lies open before you.
* [March on the Oakleaf forest] -> VictoryBattleOakleaf
* [Ride against Northblaze] -> victory_northblaze
* [Go down to the harbour] -> harbour
* [Cross into Honey Valley] -> VictoryBattleHoneyValley
+ [Turn east, where the Dark Regiments wait] -> east

=== VictoryBattleOakleaf ===
~ StoryState = "battle"
~ _isMapShown = 0
~ _isBattle = 1
~ BattleLocation += oakleaf
~ glory += 2
The archers of Oakleaf fall back before you. # glory
* [Spare their captain]
	~ Skills += self_control
	~ ach_oakleaf = 1
	~ maxLife += 5
	~ life = maxLife
	You keep your temper; the captain swears to you and his healers tend you. # skill # ach_oakleaf # life
	-> map
* [Strike the captain down] -> self_control_fail
= self_control_fail
~ oakleaf_archers = 10
~ life -= 6
His last arrow finds your side, but his archers follow the stronger hand. # life
-> map

=== victory_northblaze ===
~ StoryState = "battle"
~ _isMapShown = 0
~ _isBattle = 1
~ BattleLocation += northblaze
The knights of Northblaze break your first charge.
~ _isReplayBattle = 1
* [Set the fire trap]
	~ ach_fire_trap = 1
	~ maxGlory += 5
	~ glory += 4
	The second time, the fire breaks them and the knights kneel. # ach_fire_trap # glory
* [Offer them peace]
	~ ach_diplomacy = 1
	~ Skills += speech
	~ money -= 5
	The second time, words and gold win them over. # ach_diplomacy # skill # money
- ~ _isReplayBattle = 0
~ northblaze_knights = 6
-> map

=== harbour ===
~ StoryState = "story"
~ _isMapShown = 0
Captain Bella's ships ride at anchor beside a slave galley.
* [Hire Bella's fleet]
	~ money -= 10
	~ ach_fleet_bella = 1
	Bella takes ten gold and her ships are yours. # money # ach_fleet_bella
* [Free the galley slaves]
	~ ach_fleet_slaves = 1
	~ Skills += insight
	The freed rowers take the galley for you. # ach_fleet_slaves
- ~ codewords += fleet
~ victoryState += coalhornVictory
The ships carry the siege engines of Coalhorn.
-> map

=== VictoryBattleHoneyValley ===
~ StoryState = "battle"
~ _isMapShown = 0
~ _isBattle = 1
~ BattleLocation += honey_valley
In Honey Valley the horse lords and the Bloodpledge meet you in the field.
* [Charge the horse lords]
	~ victoryState += horseLordsVictory
	~ steppe_riders = 8
	~ life -= 3
	The riders of the steppe yield to you. # life
* [Hold the line against the Bloodpledge]
	~ victoryState += bloodpledgeVictory
	~ bloodpledge_spearmen = 12
	~ Skills += science
	Your spear wall holds, and the Bloodpledge swear to you. # skill
- ~ outremerers = 5
Men from Outremer who fought beside you stay with you.
-> map

=== east ===
~ StoryState = "story"
~ _isMapShown = 0
The Dark Regiments come out of the east.
* [Meet them at Outremer] -> VictoryBattleOutremer
* [Go to them alone] -> the_dark_regiments

=== VictoryBattleOutremer ===
~ StoryState = "battle"
~ _isBattle = 1
~ BattleLocation += outremer
~ outremerers += 10
~ glory += 3
At Outremer the Dark Regiments break, and the city opens its gates. # glory
-> END

=== the_dark_regiments ===
~ dark_regiments = 20
~ ach_dark_regiments = 1
They kneel to the one who walked into their camp unarmed. # ach_dark_regiments
-> END
