/*
 * Runs a massage table that lets a human sim give or get one of several kinds of massage with
 * another sim on the same lot. The first table to start up fills a static MassageInfos list with
 * each kind's cost, loop length, fail chance and buffs, read from the tunables. Choosing a menu
 * item runs GiveGet, which picks the partner and roles, checks the romance and enemy rules, and
 * queues GiveMassage on the masseuse. GiveMassage queues a linked GetMassage on the receiver,
 * routes both sims to the table's two slots, syncs them and drives the shared animation loop,
 * where it charges funds, rolls for failure and grants buffs and relationship. The nested buff
 * classes carry out two of the buffs that the massages grant.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectStates;
using Sims3.Gameplay.Objects.Special;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Time;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Counters;
using Sims3.Gameplay.Services;
using Sims3.SimIFace.RenderTree;
using Sims3.SimIFace.Routing;
using Sims3.SimIFace.Save;
using Sims3.SimIFace.Scenegraph;
using Sims3.SimIFace.Snippets;
using Sims3.SimIFace.Thumbnail;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Environment;
using Sims3.SimIFace.ExternalDevices;
using Sims3.SimIFace.SACS;
using SACS = Sims3.SimIFace.SACS;
using Sims3.SimIFace.Manager;
using Sims3.SimIFace.Skills;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using static Sims3.UI.ObjectPicker;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.UI.Controller.Voices;
using System;
using System.Collections.Generic;

namespace Sims3.Store.Objects
{
	[RuntimeExport]
	public class MassageTable : GameObject, INotHauntable
	{
		#region Attributes

		/// <summary>
		/// Buff ids placed in the add and fail buff arrays below, which GiveMassage.Run passes to
		/// BuffManager.AddElement.
		/// </summary>
		private const ulong kFindingNirvanaStore = 11132721365296021532UL;
		private const ulong kPinchedNerveStore = 11132721365296021533UL;
		private const ulong kPebblePreppedStore = 11132721365296021535UL;
		private const ulong kHotRockStore = 11132721365296021536UL;

		/// <summary>
		/// Written into the Swedish buff instance's effect value and also added to the receiver's
		/// Confident mood axis after a successful Swedish pass.
		/// </summary>
		private const int kRelaxBuffMoodValue = 50;
		/// <summary>
		/// Request flags passed with the final Exit state requests for both sims in
		/// GiveMassage.Run.
		/// </summary>
		private const SACS.DriverRequestFlags kWaitForAnimToFinish = (SACS.DriverRequestFlags)576;

		/// <summary>
		/// The giver routes to the first slot and the receiver to the second, so the two sims stand
		/// on opposite sides of the same table.
		/// </summary>
		const Slot kGiveSlot = Slot.RoutingSlot_0;
		const Slot kGetSlot = Slot.RoutingSlot_1;

		/// <summary>
		/// GiveMassage.Run sets this once the giver has reached its slot, and GiveMassage.Cleanup
		/// resets it; the InUse override reads it.
		/// </summary>
		private bool mIsInUse;

		static readonly string sLocalizationKey = "Store/Objects/MassageTable";
		/// <summary>
		/// Builds the key as prefix, colon and name, so "GiveMassage" is looked up as
		/// "Store/Objects/MassageTable:GiveMassage".
		/// </summary>
		static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// OnStartup adds entries to MassageInfos in this order, so an enum value up to
		/// AmazingRomantic matches its list index (Romantic is index 3); Total gets no entry.
		/// </summary>
		public enum MassageType { DeepTissue, HotStone, Swedish, Romantic, Acupuncture, AmazingRomantic, Total };

		/// <summary>
		/// One massage kind: its cost, how long the animation loop runs, its failure chance and the
		/// buffs granted on success or failure.
		/// </summary>
		public class MassageInfo
		{
			public MassageType mType;
			public string mName;
			public int mCost;
			public float mLoopTime;
			/// <summary>
			/// Passed to RandomUtil.RandomChance on each pass of the massage loop; the kinds built
			/// with 0 here never take the fail branch.
			/// </summary>
			public int mFailChance;
			public string mFailName;
			/// <summary>
			/// Buff ids; entries equal to 0 are skipped when the buffs are added, so a fail array
			/// holding only 0 grants nothing.
			/// </summary>
			public ulong[] mAddBuffs;
			public ulong[] mFailBuffs;

			public MassageInfo(MassageType type, string name, int cost,
								float loopTime, int failChance,
								ulong[] addBuffs, ulong[] failBuffs)
			{
				mType = type;
				mName = name;
				mCost = cost;
				mLoopTime = loopTime;
				mFailChance = failChance;
				// Name of the fail animation state, for example "HotStone" becomes "HotStoneFail",
				// which is played through AnimateJoinSims when the roll fails.
				mFailName = name + "Fail";
				mAddBuffs = addBuffs;
				mFailBuffs = failBuffs;
			}
		}

		/// <summary>
		/// Shared by every table and filled only once, by the first OnStartup; GetAnimName and the
		/// autonomous pick in GiveGet.Init index into it by position.
		/// </summary>
		public static List<MassageInfo> MassageInfos = new List<MassageInfo>();

		/// <summary>
		/// These costs are copied into MassageInfos at startup and charged on each loop pass, but
		/// only when the giver and receiver belong to different households; the Romantic cost is
		/// also used for AmazingRomantic.
		/// </summary>
		[Tunable, TunableComment("Deep Tissue cost")]
		static int kDeepTissueCost = 50;
		[Tunable, TunableComment("Hot Stone cost")]
		static int kHotStoneCost = 50;
		[Tunable, TunableComment("Swedish cost")]
		static int kSwedishCost = 50;
		[Tunable, TunableComment("Romantic cost")]
		static int kRomanticCost = 0;
		[Tunable, TunableComment("Acupuncture cost")]
		static int kAcupunctureCost = 50;

		/// <summary>
		/// Compared with the loop's lifetime in GiveLoopDelegate; once the lifetime passes this
		/// value the giver gets ExitReason.Finished and the animation loop ends.
		/// </summary>
		[Tunable, TunableComment("Deep Tissue loop time")]
		static float kDeepTissueLoopTime = 10.0f;
		[Tunable, TunableComment("Hot Stone loop time")]
		static float kHotStoneLoopTime = 10.0f;
		[Tunable, TunableComment("Swedish loop time")]
		static float kSwedishLoopTime = 10.0f;
		[Tunable, TunableComment("Romantic loop time")]
		static float kRomanticLoopTime = 10.0f;
		[Tunable, TunableComment("Acupuncture loop time")]
		static float kAcupunctureLoopTime = 10.0f;

		/// <summary>
		/// Only Hot Stone and Acupuncture get a fail chance; every other kind is built with 0.
		/// </summary>
		[Tunable, TunableComment("Hot Stone Random Fail Chance")]
		static int kHotStoneFailChance = 25;
		[Tunable, TunableComment("Acupuncture Random Fail Chance")]
		static int kAcupunctureFailChance = 25;

		/// <summary>
		/// On success both sims gain this much liking toward each other (twice as much for
		/// AmazingRomantic); on failure the receiver's liking toward the giver drops by this much.
		/// </summary>
		[Tunable, TunableComment("Bump to give relationship when getting massage")]
		static float kMassageRelationshipBump = 10.0f;
		/// <summary>
		/// Added to the receiver's Social, Fun and Energy motives on every GiveLoopDelegate tick,
		/// doubled for AmazingRomantic.
		/// </summary>
		[Tunable, TunableComment("Bump to give Social getting massage")]
		static float kMassageSocialBump = 5.0f;
		[Tunable, TunableComment("Bump to give Fun getting massage")]
		static float kMassageFunBump = 5.0f;
		[Tunable, TunableComment("Bump to give Energy getting massage")]
		static float kMassageEnergyBump = 5.0f;

		// Normal Buffs
		public static ulong[] kAddBuffs_DeepTissue = new ulong[] { LooseAndLimberStore.mGuid };
		/// <summary>
		/// The add arrays are granted to the receiver after a pass that is not interrupted;
		/// HighFertilityStore in the romantic arrays is further limited to females who are neither
		/// teens or younger nor elders.
		/// </summary>
		public static ulong[] kAddBuffs_HotStone = new ulong[] { kPebblePreppedStore };
		public static ulong[] kAddBuffs_Swedish = new ulong[] { 18247741396075807200UL };
		public static ulong[] kAddBuffs_Romantic = new ulong[] { HighFertilityStore.mGuid, 13271263770231523776UL };
		public static ulong[] kAddBuffs_Acupuncture = new ulong[] { kFindingNirvanaStore };
		public static ulong[] kAddBuffs_AmazingRomantic = new ulong[] { HighFertilityStore.mGuid, 13271263770231523776UL };
		/// <summary>
		/// The fail arrays go only to the receiver, and only when the fail roll succeeds.
		/// </summary>
		public static ulong[] kFailBuffs_DeepTissue = new ulong[] { 0 };
		public static ulong[] kFailBuffs_HotStone = new ulong[] { kHotRockStore };
		public static ulong[] kFailBuffs_Swedish = new ulong[] { 0 };
		public static ulong[] kFailBuffs_Romantic = new ulong[] { 0 };
		public static ulong[] kFailBuffs_Acupuncture = new ulong[] { kPinchedNerveStore };
		public static ulong[] kFailBuffs_AmazingRomantic = new ulong[] { 0 };

		public override void OnCreation()
		{
			base.OnCreation();
		}

		public override void OnStartup()
		{
			base.OnStartup();
			// Because of the count check, only the first table to start up fills the shared list,
			// using the tunable values as they are at that moment; AmazingRomantic reuses the
			// Romantic cost and loop time.
			if (MassageInfos.Count == 0)
			{
				MassageInfos.Add(new MassageInfo(MassageType.DeepTissue, "DeepTissue", kDeepTissueCost, kDeepTissueLoopTime, 0, kAddBuffs_DeepTissue, kFailBuffs_DeepTissue));
				MassageInfos.Add(new MassageInfo(MassageType.HotStone, "HotStone", kHotStoneCost, kHotStoneLoopTime, kHotStoneFailChance, kAddBuffs_HotStone, kFailBuffs_HotStone));
				MassageInfos.Add(new MassageInfo(MassageType.Swedish, "Swedish", kSwedishCost, kSwedishLoopTime, 0, kAddBuffs_Swedish, kFailBuffs_Swedish));
				MassageInfos.Add(new MassageInfo(MassageType.Romantic, "Romantic", kRomanticCost, kRomanticLoopTime, 0, kAddBuffs_Romantic, kFailBuffs_Romantic));
				MassageInfos.Add(new MassageInfo(MassageType.Acupuncture, "Acupuncture", kAcupunctureCost, kAcupunctureLoopTime, kAcupunctureFailChance, kAddBuffs_Acupuncture, kFailBuffs_Acupuncture));
				MassageInfos.Add(new MassageInfo(MassageType.AmazingRomantic, "AmazingRomantic", kRomanticCost, kRomanticLoopTime, 0, kAddBuffs_AmazingRomantic, kFailBuffs_AmazingRomantic));
			}
			// Makes the table an item that can go in a sim's inventory, and registers GiveGet,
			// whose definition expands into one menu item for each massage kind and direction.
			AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
			AddInteraction(GiveGet.Singleton);
		}

		/// <summary>
		/// Reports the table as busy while a massage holds it, and otherwise falls back to the base
		/// check.
		/// </summary>
		public override bool InUse
		{
			get
			{
				if (mIsInUse)
				{
					return true;
				}
				return base.InUse;
			}
		}

		/// <summary>
		/// True only for a non-null sim whose posture is SwimmingInPool.
		/// </summary>
		static bool SimIsSwimming(Sim sim)
		{
			if (sim != null && (sim.Posture is SwimmingInPool))
				return true;
			return false;
		}

		/// <summary>
		/// Sims wearing a genie outfit and the grim reaper keep their clothes. For everyone else
		/// the outfit name is built from the age prefix, the gender prefix and "MassageTowel", and
		/// a Naked-category outfit is created from it.
		/// </summary>
		public static void ChangeSimToTowelOutfit(Sim s)
		{
			if (s.CurrentOutfitCategory == OutfitCategories.MagicGenie || s.Service is GrimReaper)
			{
				return;
			}
			SimOutfit newOutfit = null;
			SimDescription sd = s.SimDescription;
			string towelName = OutfitUtils.GetAgePrefix(sd.Age, true) + OutfitUtils.GetGenderPrefix(sd.Gender) + TowelOutfitSuffix;
			ResourceKey key = ResourceKey.CreateOutfitKey(towelName, 0x02000000u);
			newOutfit = OutfitUtils.CreateOutfitForSim(sd, key, OutfitCategories.Naked, true);
			if (newOutfit != null)
			{
				s.SwitchToOutfitWithSpin(newOutfit.Key);
				return;
			}
			// Reached only when no towel outfit could be created, so the sim changes into its
			// Career outfit instead.
			s.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Invalid, OutfitCategories.Career);
		}

		const string TowelOutfitSuffix = "MassageTowel";

		/// <summary>
		/// GetMassage calls this at the end of its Run; it skips the same genie and grim reaper
		/// cases as the towel change.
		/// </summary>
		public static void ChangeSimToEverydayOutfit(Sim s)
		{
			if (s.CurrentOutfitCategory == OutfitCategories.MagicGenie || s.Service is GrimReaper)
			{
				return;
			}
			s.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Invalid, OutfitCategories.Everyday);
		}

		/// <summary>
		/// Works on a copy of the lot's sims: it removes the actor, then removes children and
		/// younger, non-humans, robots and sims whose queue is missing or cannot take player
		/// commands. The loop enumerates lotSims and removes from the copy, so the removals do not
		/// disturb the enumeration. The result can be empty.
		/// </summary>
		private List<Sim> GetValidMassageSims(Sim actor)
		{
			IEnumerable<Sim> lotSims = LotCurrent.GetSims();
			List<Sim> validSims = new List<Sim>(lotSims);
			validSims.Remove(actor);
			foreach (Sim sim in lotSims)
			{
				if (sim.SimDescription.ChildOrBelow || !sim.IsHuman || sim.SimDescription.IsRobot)
				{
					validSims.Remove(sim);
				}
				if (sim.InteractionQueue == null || !sim.InteractionQueue.CanPlayerQueue())
				{
					validSims.Remove(sim);
				}
			}
			return validSims;
		}

		#endregion

		#region Events

		/// <summary>
		/// Animation event ids that OnCandleChanged handles: the first switches the flame material
		/// on, the second sets the final candle geometry.
		/// </summary>
		const uint kCandleOneOn = 100;
		const uint kCandleTwoOn = 101;

		#endregion

		#region Stone

		/// <summary>
		/// A game object with package name accessoryMTHot, which is the same name passed to
		/// CreateProp for the stones shown in a failed massage.
		/// </summary>
		[RuntimeExport]
		public class Stone : GameObject
		{
			#region Attributes

			public const string kPackageName = "accessoryMTHot";
			public const string kScriptClass = "Sims3.Store.Objects.MassageTaable+Stone";

			static readonly string sLocalizationKey = "Store/Objects/Stone";
			static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}
			static string LocalizeString(bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
			}

			#endregion
			#region Interactions

			// This interaction only exists to block running
			sealed class InteractionProxy : Interaction<Sim, Stone>
			{
				public new static readonly InteractionDefinition Singleton = new InteractionProxy.Definition();

				protected override bool Run()
				{
					throw new NotImplementedException("This interaction should never be run");
				}

				[DoesntRequireTuning]
				class Definition : InteractionDefinition<Sim, Stone, InteractionProxy>
				{
					protected override string GetInteractionName(Sim a, Stone target, InteractionObjectPair interaction)
					{
						return "Never Displayed: InteractionProxy";
					}

					/// <summary>
					/// Returning false keeps this interaction out of every menu and autonomous
					/// choice, so the throwing Run is never reached that way.
					/// </summary>
					protected override bool Test(Sim Actor, Stone Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
					{
						return false;
					}
				}
			}

			#endregion
		}
		#endregion

		#region GiveGet

		/// <summary>
		/// How far each sim may stand from the table after routing; if either sim is farther away,
		/// GiveMassage.Run gives up.
		/// </summary>
		const float mMaxDistToTable = 1.1f;
		/// <summary>
		/// An immediate interaction whose only job is setup: Init works out the partner, the roles
		/// and the kind of massage, and Run hands the work off by queuing GiveMassage on whichever
		/// sim is the masseuse.
		/// </summary>
		class GiveGet : Interaction<Sim, MassageTable>, IImmediateInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			public class Definition : InteractionDefinition<Sim, MassageTable, GiveGet>
			{
				/// <summary>
				/// AddInteractions creates one Definition for each massage kind and direction;
				/// mGetting true means the actor receives the massage.
				/// </summary>
				public bool mGetting;
				public MassageInfo mMassInfo;
				public string[] mMenuPath;
				/// <summary>
				/// GetPath sets this to 2, and each later name request counts it down: the first
				/// two requests return only the kind's localized name, and after that the full
				/// "give or get" caption with the kind on a new line.
				/// </summary>
				int mIsMenuNameCount;

				public Definition() { }

				public Definition(bool getting, MassageInfo massInfo, string[] menuPath)
				{
					mGetting = getting;
					mMassInfo = massInfo;
					mMenuPath = menuPath;
				}

				/// <summary>
				/// Only humans that are not robots can start a massage from the menu.
				/// </summary>
				protected override bool Test(Sim a, MassageTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!a.IsHuman || a.SimDescription.IsRobot)
					{
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					mIsMenuNameCount = 2; // One to Give, get,  the second to pick massage type
					return mMenuPath;
				}

				protected override string GetInteractionName(Sim a, MassageTable target, InteractionObjectPair interaction)
				{
					if (mIsMenuNameCount > 0)
					{
						mIsMenuNameCount--;
						return MassageTable.LocalizeString(mMassInfo.mName);
					}
					// The shared Singleton definition has no mMassInfo, so its name is the empty
					// string.
					string str = "";
					if (mMassInfo != null)
					{
						if (mGetting)
						{
							str = MassageTable.LocalizeString("GetMassage");
						}
						else
						{
							str = MassageTable.LocalizeString("GiveMassage");
						}
						str = str + "\n" + MassageTable.LocalizeString(mMassInfo.mName);
					}
					return str;
				}

				/// <summary>
				/// Adds a give item and a get item for each kind, grouped under the "Give
				/// Massage..." and "Get Massage..." submenus. An actor with the checked trait gets
				/// no give item for Romantic. AmazingRomantic never gets a get item, and its give
				/// item appears only for an actor with that trait. So a sim with the trait sees
				/// Romantic only under Get and AmazingRomantic only under Give, and a sim without
				/// it sees Romantic under both and no AmazingRomantic.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, MassageTable target, List<InteractionObjectPair> results)
				{
					if (actor.SimDescription.IsRobot)
					{
						return;
					}

					// All items share these two path arrays, so they collect under the same two
					// submenus.
					string[] giveMenuPath = new string[1] { MassageTable.LocalizeString("GiveMassage") + Localization.Ellipsis };
					string[] getMenuPath = new string[1] { MassageTable.LocalizeString("GetMassage") + Localization.Ellipsis };

					foreach (MassageInfo info in MassageInfos)
					{
						bool giveRomantic = true;
						bool getRomantic = true;

						if (info.mType == MassageType.Romantic)
						{
							if (actor.TraitManager.HasElement((TraitNames)13271263770231522000UL))
								giveRomantic = false;
						}
						else if (info.mType == MassageType.AmazingRomantic)
						{
							getRomantic = false;
							if (!actor.TraitManager.HasElement((TraitNames)13271263770231522000UL))
								giveRomantic = false;
						}

						if (giveRomantic)
						{
							GiveGet.Definition giveDef = new GiveGet.Definition(false, info, giveMenuPath);
							InteractionObjectPair pair = new InteractionObjectPair(giveDef, target);
							results.Add(pair);
						}
						if (getRomantic)
						{
							GiveGet.Definition getDef = new GiveGet.Definition(true, info, getMenuPath);
							InteractionObjectPair pair = new InteractionObjectPair(getDef, target);
							results.Add(pair);
						}
					}
				}

				/// <summary>
				/// Shows a picker with exactly one selectable row, listing the sims from
				/// GetValidMassageSims; Init reads the chosen sim back through GetSelectedObject.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;

					MassageTable actor = parameters.Target as MassageTable;

					List<Sim> simList = actor.GetValidMassageSims(parameters.Actor as Sim);
					PopulateSimPicker(ref parameters, out listObjs, out headers, simList, false);
				}
			}

			/// <summary>
			/// When autonomous, the sim picks a random valid partner and a random kind, and getting
			/// stays false, so the autonomous actor is always the masseuse. When the player chose
			/// the item, the partner comes from the picker and the kind and direction come from the
			/// definition.
			/// </summary>
			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);

				Sim targetSim = null;
				bool getting = false;
				List<Sim> valid;
				if (Autonomous)
				{
					valid = Target.GetValidMassageSims(Actor);
					if (valid.Count == 0)
					{
						return;
					}

					targetSim = valid[RandomUtil.GetInt(valid.Count - 1)];
					mMassInfo = MassageTable.MassageInfos[RandomUtil.GetInt(4)];
				}
				else
				{
					targetSim = GetSelectedObject() as Sim;
					Definition def = InteractionDefinition as Definition;
					mMassInfo = def.mMassInfo;
					getting = def.mGetting;
				}
				// Returning without setting Cancelled still stops the massage, because Run bails
				// out while mMasseuse and mMassagee are null.
				if (targetSim == null)
					return;

				// When getting, the chosen partner gives the massage and the actor receives it.
				if (getting)
				{
					mMasseuse = targetSim;
					mMassagee = Actor;
				}
				else
				{
					mMasseuse = Actor;
					mMassagee = targetSim;
				}

				bool cancel = false;
				Sim selectedSim;
				Sim otherSim;
				// Notifications go to the masseuse if it is selectable and otherwise to the
				// receiver, and name the other sim.
				if (mMasseuse.IsSelectable)
				{
					selectedSim = mMasseuse;
					otherSim = mMassagee;
				}
				else
				{
					selectedSim = mMassagee;
					otherSim = mMasseuse;
				}

				// A romantic massage is allowed only when both sims are young adults or older, are
				// in a romantic relationship, and CanGetRomantic allows it.
				bool validRomantic = false;
				if (Actor.SimDescription.YoungAdultOrAbove && targetSim.SimDescription.YoungAdultOrAbove)
				{
					if (Actor.IsInRomanticRelationshipWith(targetSim))  // Actual relationship
					{
						if (Actor.CanGetRomantic(targetSim, false))
						{
							validRomantic = true;
						}
					}
				}

				if ((mMassInfo.mType == MassageType.Romantic) || (mMassInfo.mType == MassageType.AmazingRomantic))
				{
					if (!validRomantic)
					{
						// Only player-chosen massages explain why they were refused; autonomous
						// ones are cancelled silently.
						if (!Autonomous)
							selectedSim.ShowTNSIfSelectable(MassageTable.LocalizeString("InvalidRomanticMassage", otherSim), StyledNotification.NotificationStyle.kGameMessageNegative);
						cancel = true;
					}
				}

				// Enemies cannot massage each other, in either role.
				Relationship relation = targetSim.GetRelationship(Actor, true);
				if (relation.AreEnemies())
				{
					if (!Autonomous)
						selectedSim.ShowTNSIfSelectable(MassageTable.LocalizeString("NoMassageForEnemy", otherSim), StyledNotification.NotificationStyle.kGameMessageNegative);
					cancel = true;
				}

				// Run checks this flag first and returns without queuing anything.
				if (cancel)
				{
					Cancelled = true;
				}
			}

			public Sim mMasseuse;
			public Sim mMassagee;
			public MassageInfo mMassInfo;

			/// <summary>
			/// Queues a GiveMassage on the masseuse at the masseuse's inherited priority and passes
			/// it the kind and the receiver. Every path returns false; the massage itself continues
			/// in the queued GiveMassage.
			/// </summary>
			protected override bool Run()
			{
				if ((Cancelled) || (mMasseuse == null) || (mMassagee == null))
				{
					return false;
				}

				GiveMassage msg = MassageTable.GiveMassage.Singleton.CreateInstance(Target, mMasseuse, mMasseuse.InheritedPriority(), Autonomous, true) as GiveMassage;
				if (msg == null)
				{
					return false;
				}
				msg.mMassInfo = mMassInfo;
				msg.mMassagee = mMassagee;

				if (mMasseuse.InteractionQueue.Add(msg) == false)
				{
					return false;
				}

				GiveMassage.Definition def = msg.InteractionDefinition as GiveMassage.Definition;
				def.mMassInfo = mMassInfo;
				return false;
			}
		}
		#endregion

		#region GiveMassage

		/// <summary>
		/// The giver's side of the massage. It creates and links the receiver's GetMassage, brings
		/// both sims to the table and runs the passes of the massage, and it can chain further
		/// queued massages for the same receiver.
		/// </summary>
		private sealed class GiveMassage : Interaction<Sim, MassageTable>, IIgnoreLonerRestrictionsInteraction
		{
			public new static readonly InteractionDefinition Singleton = new Definition();

			public sealed class Definition : InteractionDefinition<Sim, MassageTable, GiveMassage>
			{
				/// <summary>
				/// Set by GiveGet.Run and by GiveMassage.Run, and updated again when a following
				/// massage is chained on.
				/// </summary>
				public MassageInfo mMassInfo;

				protected override bool Test(Sim actor, MassageTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.IsHuman)
					{
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, MassageTable target, InteractionObjectPair iop)
				{
					return MassageTable.LocalizeString("GiveMassage");
				}
			}

			public MassageInfo mMassInfo;

			public Sim mMassagee;

			/// <summary>
			/// Captured just before StartSync; SyncLoopCallback measures from it to give up on a
			/// receiver that never starts.
			/// </summary>
			private DateAndTime mSyncStartTime;

			public override string GetInteractionName()
			{
				string str = MassageTable.LocalizeString("GiveMassage");
				if (mMassInfo != null)
				{
					str = str + "\n" + MassageTable.LocalizeString(mMassInfo.mName);
				}
				return str;
			}

			/// <summary>
			/// AmazingRomantic reuses the Romantic animation states by taking the name of
			/// MassageInfos entry 3; every other kind uses its own name.
			/// </summary>
			private string GetAnimName(MassageInfo info)
			{
				if (info.mType == MassageType.AmazingRomantic)
				{
					return MassageInfos[3].mName;
				}
				return info.mName;
			}

			/// <summary>
			/// Sleep lengths after the enter animation and after the exit requests.
			/// </summary>
			const uint kEnterSleepDelay = 90;
			const uint kExitSleepDelay = 90;     //	trimming the time between the re-entry of animation sequence to allow better transition between massage strokes
			// Set for testing to force the fail outcome of every massage
			bool kForceFail = false;

			/// <summary>
			/// The order of steps matters. The receiver gets GetMassage at the front of its queue,
			/// the giver routes and claims the table, both sims sync and reach WalkIn, and then the
			/// state machine starts. After that, each pass of the outer loop plays one massage. Any
			/// failure before the loop returns false.
			/// </summary>
			protected override bool Run()
			{
				if (Cancelled)
				{
					return false;
				}

				Sim m = mMassagee;
				// The receiver must exist, must not be dead unless it is a ghost, and must have a
				// queue to put GetMassage in.
				if ((m == null) || (m.SimDescription.IsDead && !m.SimDescription.IsGhost) || (m.InteractionQueue == null))
					return false;

				GetMassage msg = MassageTable.GetMassage.Singleton.CreateInstance(Target, mMassagee, mMassagee.InheritedPriority(), Autonomous, true) as GetMassage;
				if (msg == null)
				{
					return false;
				}

				msg.mMasseuse = Actor;
				msg.mMassInfo = mMassInfo;

				// Linking lets the receiver's WaitForMasterInteractionToFinish block on this
				// interaction until FinishLinkedInteraction releases it.
				LinkedInteractionInstance = msg;

				Actor.SynchronizationLevel = Sim.SyncLevel.Unlock;
				m.SynchronizationLevel = Sim.SyncLevel.Unlock;

				// AddNext puts GetMassage ahead of anything else the receiver has queued.
				if (m.InteractionQueue.AddNext(msg) == false)
				{
					return false;
				}

				// route and setup the sims
				// route giver first			
				if (Actor.RouteToSlot(Target, MassageTable.kGiveSlot) == false)
				{
					return false;
				}
				Actor.ClearExitReasons();

				// Claimed only after the giver has reached its slot; Cleanup releases it.
				Target.mIsInUse = true;

				GiveMassage.Definition def = InteractionDefinition as GiveMassage.Definition;
				def.mMassInfo = mMassInfo;

				mSyncStartTime = SimClock.CurrentTime();
				// SyncLoopCallback runs while the sims sync, and it can end the wait on motive
				// distress or after about 15 minutes if the receiver never starts GetMassage.
				if (!StartSync(true, false, SyncLoopCallback))
				{
					return false;
				}

				// Check that everything is in place
				float giverDist = Actor.GetDistanceToObject(Target);
				float recieverDist = m.GetDistanceToObject(Target);
				// For example, a giver left 1.3 away from the table exceeds the 1.1 limit, and the
				// massage is abandoned.
				if ((giverDist > MassageTable.mMaxDistToTable) || (recieverDist > MassageTable.mMaxDistToTable))
				{
					return false;
				}

				// Wait for sims to be in place
				Actor.LoopIdle();

				// GetMassage raises the receiver to WalkIn on its own side; the wait fails if the
				// receiver does not match within 60.
				Actor.SynchronizationLevel = Sim.SyncLevel.WalkIn;

				Actor.ClearExitReasons();

				if (!Actor.WaitForSynchronizationLevelWithSim(m, Sim.SyncLevel.WalkIn, 60.0f))
				{
					return false;
				}

				if (Cancelled)
				{
					return false;
				}

				// Lock all commodities
				StandardEntry();

				BeginCommodityUpdates();

				// The giver plays as actor "x" and the receiver as actor "y" in the MassageTable
				// state machine.
				EnterStateMachine("MassageTable", "Enter", "x");
				SetActor("y", m);
				EnterState("y", "Enter");

				// Do the first loop
				AnimateJoinSims("EnterMassage");

				Simulator.Sleep(kEnterSleepDelay);

				bool fail = false;
				bool keepGoing = true;

				// Go into loop
				while (keepGoing)
				{
					UpdateCaption = true;

					// Payment is taken on each pass and only between households. With a cost of 50
					// the giver gains 50 and the receiver loses 50. A receiver with less than the
					// cost is told so and the pass is cancelled. Same-household massages and the
					// 0-cost romantic kinds never pay.
					if (Actor.Household != m.Household)
					{
						if (m.FamilyFunds < mMassInfo.mCost)
						{
							m.ShowTNSIfSelectable(MassageTable.LocalizeString("NotEnoughFunds"), StyledNotification.NotificationStyle.kGameMessageNegative);
							keepGoing = false;
							Cancelled = true;
						}
						else
						{
							Actor.ModifyFunds(mMassInfo.mCost);
							m.ModifyFunds(-mMassInfo.mCost);
						}
					}

					if (Cancelled)
					{
						keepGoing = false;
						break;
					}

					// The roll is made fresh on each pass, so a chained Hot Stone after a
					// successful Swedish can still fail.
					fail = RandomUtil.RandomChance(mMassInfo.mFailChance);
					if (kForceFail == true)
					{
						fail = true;
					}

					if (fail)
					{
						// Render the stones
						string[] stones = new string[] { "stone", "stone1", "stone2", "stone3" };
						// Each of the four prop actor names gets a newly created accessoryMTHot
						// prop, created out of the world, before the fail animation runs.
						foreach (string s in stones)
						{
							ObjectGuid stoneGuid = GlobalFunctions.CreateProp("accessoryMTHot", (ProductVersion)uint.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
							mCurrentStateMachine.SetPropActor(s, stoneGuid);
						}

						AnimateJoinSims(mMassInfo.mFailName);
						foreach (ulong buffGuid in mMassInfo.mFailBuffs)
						{
							if (buffGuid != 0)
							{
								m.BuffManager.AddElement(buffGuid, Origin.None);
							}
						}

						// A failure lowers only the receiver's liking toward the giver, gives
						// Repulsed feedback and ends the loop, so no chained massage follows.
						Relationship relation = m.GetRelationship(Actor, true);
						relation.LTR.UpdateLiking(-MassageTable.kMassageRelationshipBump);

						SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Repulsed, m, Actor, false);

						keepGoing = false;

						// Onlookers with this trait who can see the table get a buff
						List<Sim> actors = Target.LotCurrent.GetAllActors();
						// The receiver is excluded, so only other sims on the lot with the checked
						// trait who can see the table or share its room get the buff.
						actors.Remove(m);
						foreach (Sim s in actors)
						{
							if ((s != null) && (s.TraitManager.HasElement((TraitNames)13271263770231521952UL)))
							{
								if ((s.CouldSeeObject(Target, s.Position) == true) || (s.RoomId == Target.RoomId))
								{
									s.BuffManager.AddElement((BuffNames)344525470628758144UL, Origin.None);
								}
							}
						}

						AnimateJoinSims("FailExit");
					}
					else
					{
						// The multiplier is 2 only for AmazingRomantic, and it doubles the
						// relationship gain after the pass.
						float bump = 1.0f;
						if ((mMassInfo.mType == MassageType.Romantic) || (mMassInfo.mType == MassageType.AmazingRomantic))
						{
							if (mMassInfo.mType == MassageType.AmazingRomantic)
							{
								bump = 2.0f;
							}

							// Romantic kinds light the candle geometry; the two one-shot handlers
							// switch the flame and final geometry when the animation fires their
							// events.
							Target.SetGeometryState("CandleOn");
							this.AddSynchronousOneShotScriptEventHandler(kCandleOneOn, OnCandleChanged);
							this.AddSynchronousOneShotScriptEventHandler(kCandleTwoOn, OnCandleChanged);
						}
						// Both sims enter the animation state of the kind, which GetAnimName maps
						// to the Romantic state for AmazingRomantic.
						mCurrentStateMachine.RequestState(false, "x", GetAnimName(mMassInfo), SACS.DriverRequestFlags.TempIdleUnderneath);
						mCurrentStateMachine.RequestState(true, "y", GetAnimName(mMassInfo), SACS.DriverRequestFlags.TempIdleUnderneath);

						// Do actual main Loop
						Actor.ClearExitReasons();
						m.ClearExitReasons();
						// DoLoop calls GiveLoopDelegate until the giver has one of these exit
						// reasons; GiveLoopDelegate adds Finished once the loop time has passed.
						ExitReason loopReasons = ExitReason.Finished
												| ExitReason.Canceled
												| ExitReason.MotiveDistressNeedsToRun
												| (ExitReason)0x118;
						DoLoop(loopReasons, GiveLoopDelegate, mCurrentStateMachine);

						// With Finished removed, a loop that simply ran its full time does not
						// count as an interruption. Any other listed reason on either sim means
						// the pass gave no rewards and the loop stops.
						loopReasons &= ~ExitReason.Finished;

						bool CancelInteractions;
						CancelInteractions = (Actor.ExitReason & loopReasons) != ExitReason.None;
						CancelInteractions |= (m.ExitReason & loopReasons) != ExitReason.None;
						if (CancelInteractions)
						{
							keepGoing = false;
						}
						else
						{
							foreach (ulong buffGuid in mMassInfo.mAddBuffs)
							{
								if (buffGuid != 0)
								{
									bool add = true;
									if (buffGuid == HighFertilityStore.mGuid)
									{
										// HighFertility is only for women of child bearing age,
										// so men, teens and below, and elders don't get it.
										if (m.SimDescription.IsFemale == false)	// Check if Female
										{
											add = false;
										}
										else if (m.SimDescription.Elder || m.SimDescription.TeenOrBelow)
										{
											add = false;
										}
									}
									if (add == true)
									{
										m.BuffManager.AddElement(buffGuid, Origin.None);

										// The Swedish massage buff also raises the mood
										if (buffGuid == 18247741396075807200UL)
										{
											// The Swedish buff instance gets its mood axis set to
											// Fine and its effect value set to 50, and the
											// receiver also gets 50 added on the Confident axis.
											BuffInstance bi = m.BuffManager.GetElement((BuffNames)18247741396075807200UL);
											bi.mAxisEffected = MoodAxis.Fine;
											bi.mEffectValue = MassageTable.kRelaxBuffMoodValue;
											m.MoodManager.AddEffect(MoodAxis.Confident, MassageTable.kRelaxBuffMoodValue);
										}

									}
								}
							}
							// Liking goes up in both directions by the bump, 10 by default, or 20
							// for AmazingRomantic.
							Relationship relation = Actor.GetRelationship(m, true);
							relation.LTR.UpdateLiking(MassageTable.kMassageRelationshipBump * bump);

							relation = m.GetRelationship(Actor, true);
							relation.LTR.UpdateLiking(MassageTable.kMassageRelationshipBump * bump);

							SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.GettingMassage, Actor, m, true);

							// After a Deep Tissue or Swedish pass, a receiver holding the first
							// checked buff has it and two related buffs removed.
							if ((mMassInfo.mType == MassageType.DeepTissue)
								|| (mMassInfo.mType == MassageType.Swedish))
							{
								if (m.BuffManager.HasElement((BuffNames)13271263770231523712UL))
								{
									m.BuffManager.RemoveElement((BuffNames)13271263770231523712UL);
									m.BuffManager.RemoveElement((BuffNames)13271263770231523520UL);
									m.BuffManager.RemoveElement((BuffNames)6412845600051089856UL);
								}
							}
						}

						if ((mMassInfo.mType == MassageType.Romantic) ||
							(mMassInfo.mType == MassageType.AmazingRomantic))
						{
							// The candles are turned off after every romantic pass, whether or not
							// it was interrupted.
							Target.SetGeometryState("CandleOff");
							Target.SetMaterial("default");
						}

						// kRomanced is sent after every pass that was neither a failure nor
						// interrupted, whatever the kind.
						if (keepGoing)
						{
							// New Event - Romanced
							EventTracker.SendEvent(EventTypeId.kRomanced, m);

							// Check whether the next interaction is another massage for the same
							// sim on this table, so 2 massages can be done in a row
							GiveMassage giveMsg = Actor.InteractionQueue.GetNextInteraction() as GiveMassage;
							// Cancelled GiveMassage entries at the front of the giver's queue are
							// removed so that the chaining check sees the next live one.
							while (giveMsg != null && giveMsg.Cancelled)
							{
								Actor.InteractionQueue.CancelInteraction(giveMsg, true);
								giveMsg = Actor.InteractionQueue.GetNextInteraction() as GiveMassage;
							}

							// If the giver's next queued massage is for the same receiver on this
							// table, its kind is taken over here. The definition and the linked
							// GetMassage are updated so their captions follow, and the queued copy
							// is cancelled, so the sims stay in place for another pass.
							if ((giveMsg != null) && (giveMsg.mMassagee == m) && (giveMsg.Target == Target))
							{
								mMassInfo = giveMsg.mMassInfo;
								def.mMassInfo = mMassInfo;
								msg.mMassInfo = mMassInfo;
								Actor.InteractionQueue.CancelInteraction(giveMsg, true);
							}
							else
							{
								keepGoing = false;
							}
						}
					}
				} // Keep going loop

				// The normal exit animation plays only when the last pass did not fail, because
				// the fail branch already played FailExit.
				if (fail == false)
				{
					mCurrentStateMachine.RequestState(false, "x", "Exit", MassageTable.kWaitForAnimToFinish);
					mCurrentStateMachine.RequestState(true, "y", "Exit", MassageTable.kWaitForAnimToFinish);
					Simulator.Sleep(kExitSleepDelay);
				}

				// Clean up
				FinishLinkedInteraction(true);

				// Unlock all commodities
				EndCommodityUpdates(true);
				StandardExit();

				// Make sure everything is done
				WaitForSyncComplete();

				// Reached after the loop however it ended, including when the receiver could not
				// pay or the massage failed; only setup problems before the loop return false.
				return true;
			}

			/// <summary>
			/// Handles the two candle events registered for romantic passes; other event ids are
			/// ignored.
			/// </summary>
			private void OnCandleChanged(StateMachineClient smc, IEvent evt)
			{
				switch (evt.EventId)
				{
					case MassageTable.kCandleOneOn:
						Target.SetMaterial("flameOn");
						break;
					case MassageTable.kCandleTwoOn:
						Target.SetGeometryState("CandleFinal");
						break;
				}
			}

			/// <summary>
			/// Releases the table and resets the candle material and geometry, so the next user
			/// starts with the candles off.
			/// </summary>
			public override void Cleanup()
			{
				Target.mIsInUse = false;
				Target.SetMaterial("default");
				Target.SetGeometryState("CandleOff");
				base.Cleanup();
			}

			/// <summary>
			/// Returning false stops the sync wait. Motive distress, except for the two excluded
			/// motives, marks the giver to leave and returns false. The masked exit reasons on
			/// either sim mark the giver but return true. If the receiver's current interaction is
			/// still not GetMassage more than 15 sim minutes after the sync started (for example,
			/// 16 minutes in), the giver is cancelled.
			/// </summary>
			private bool SyncLoopCallback()
			{
				if (Actor.Motives.MotiveInDistress != null)
				{
					BuffNames mid = Actor.Motives.MotiveInDistress.Guid;

					if (Actor.Motives.InMotiveDistress && mid != (BuffNames)13271263770231523088UL && mid != (BuffNames)10086937382061335568UL)
					{
						Actor.AddExitReason(ExitReason.MotiveDistressNeedsToRun);
						return false;
					}
				}

				Sim rSim = mMassagee;
				if (((Actor.ExitReason | rSim.ExitReason) & (ExitReason)0x8020) != ExitReason.None)
				{
					Actor.AddExitReason(ExitReason.MotiveDistressNeedsToRun);
				}

				// if the receiver is not getting the massage yet, give up after a while
				if (rSim.InteractionQueue.GetCurrentInteraction() is GetMassage == false)
				{
					float syncWaitTime = SimClock.ElapsedTime(TimeUnit.Minutes, mSyncStartTime);
					// kept short so sims don't get stuck at the table (ex. NPC giver didn't realize GetMassage interaction failed)
					if (syncWaitTime > 15.0f)
					{
						Actor.AddExitReason(ExitReason.Canceled);
						return false;
					}
				}

				return true;
			}

			// This is the part where the sims do their animation loop and it plays in the mCurrentStateMachine.
			private void GiveLoopDelegate(StateMachineClient smc, LoopData loopData)
			{
				// DoLoop calls this on every tick. When the loop's lifetime passes mLoopTime (10
				// by default), the Finished exit reason ends DoLoop at the end of the pass.
				if (loopData.mLifeTime > mMassInfo.mLoopTime)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				Sim s = mMassagee;

				float bump = 1.0f;
				if (mMassInfo.mType == MassageType.AmazingRomantic)
				{
					bump = 2.0f;
				}

                // Each tick the receiver gains Social, Fun and Energy, 5 each by default or 10 for
                // AmazingRomantic, but only for motives it has.
                if (s.Motives.HasMotive(CommodityKind.Social))
                    s.Motives.ChangeValue(CommodityKind.Social, MassageTable.kMassageSocialBump * bump);

                if (s.Motives.HasMotive(CommodityKind.Fun))
                    s.Motives.ChangeValue(CommodityKind.Fun, MassageTable.kMassageFunBump * bump);

                if (s.Motives.HasMotive(CommodityKind.Energy))
                    s.Motives.ChangeValue(CommodityKind.Energy, MassageTable.kMassageEnergyBump * bump);

                // Both Cancelled flags are cleared on every tick, which leaves exit reasons to
                // decide when the loop ends.
                s.InteractionQueue.GetCurrentInteraction().Cancelled = false;
				Cancelled = false;

				if (((Actor.ExitReason | s.ExitReason) & (ExitReason)0x8020) != ExitReason.None)
					Actor.AddExitReason(ExitReason.MotiveDistressNeedsToRun);

				// Givers in either of the two checked careers gain 0.75 performance or experience
				// and 0.1 career progress on every tick.
				if (Actor.Occupation != null && ((ulong)Actor.Occupation.mCareerGuid == 18577451861959840UL || (ulong)Actor.Occupation.mCareerGuid == 18577451861959824UL))
				{
					Actor.Occupation.UpdatePerformanceOrExperience(0.75f);
					Actor.Occupation.UpdateCareer(0.1f);
				}
			}

			public GiveMassage()
			{
			}
		}

		#endregion
		#region GetMassage

		/// <summary>
		/// The receiver's side. It routes to the second slot, syncs, changes into the towel outfit,
		/// reaches WalkIn, then holds until the linked GiveMassage finishes, and finally changes
		/// back into everyday clothes.
		/// </summary>
		private sealed class GetMassage : Interaction<Sim, MassageTable>, IIgnoreLonerRestrictionsInteraction
		{
			public new static readonly InteractionDefinition Singleton = new Definition();

			public sealed class Definition : InteractionDefinition<Sim, MassageTable, GetMassage>
			{
				protected override bool Test(Sim actor, MassageTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.IsHuman)
					{
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, MassageTable target, InteractionObjectPair iop)
				{
					return MassageTable.LocalizeString("GetMassage");
				}
			}

			/// <summary>
			/// GiveMassage.Run fills both fields before queuing this interaction; mMassInfo is
			/// replaced when a chained massage starts, so the caption tracks the current kind.
			/// </summary>
			public Sim mMasseuse;
			public MassageInfo mMassInfo;

			public override string GetInteractionName()
			{
				string str = MassageTable.LocalizeString("GetMassage");
				if (mMassInfo != null)
				{
					str = str + "\n" + MassageTable.LocalizeString(mMassInfo.mName);
				}
				return str;
			}
			// Get
			protected override bool Run()
			{
				// Route the other to its slot
				if (Actor.RouteToSlot(Target, MassageTable.kGetSlot) == false)
				{
					return false;
				}
				Actor.ClearExitReasons();

				if (StartSync(false) == false)
				{
					return false;
				}

				// The towel change happens after the sync starts and before the WalkIn wait, so
				// the receiver changes at the table.
				ChangeSimToTowelOutfit(Actor);
				Actor.LoopIdle();

				// Wait for sims to be in place
				Actor.SynchronizationLevel = Sim.SyncLevel.WalkIn;
				Actor.ClearExitReasons();

				if (!Actor.WaitForSynchronizationLevelWithSim(mMasseuse, Sim.SyncLevel.WalkIn, 60.0f))
				{
					return false;
				}

				// Lock all commodities				
				StandardEntry();

				BeginCommodityUpdates();
				// The receiver's commodity updates cover the whole time the giver runs its loop,
				// until FinishLinkedInteraction releases this wait.
				WaitForMasterInteractionToFinish();
				EndCommodityUpdates(true);
				StandardExit();

				// Make sure everything is done				
				WaitForSyncComplete();

				ChangeSimToEverydayOutfit(Actor);

				return true;
			}

			public GetMassage()
			{
			}
		}

		#endregion

		#region Buffs

		/// <summary>
		/// While active, this buff checks the sim every 0.1 sim minutes. If the sim also carries
		/// the checked buff with a positive or -1 timeout, that buff's timeout is set to -0.1 and
		/// the Recreation motive is set to its maximum.
		/// </summary>
		public class LooseAndLimberStore : Buff
		{
			/// <summary>
			/// The id that kAddBuffs_DeepTissue grants.
			/// </summary>
			public const ulong mGuid = 11132721365296021534UL;

			public LooseAndLimberStore(BuffData info) : base(info)
			{
			}

			public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
			{
				// Expects the instance made by CreateBuffInstance; the sim is stored before the
				// alarm starts, because the alarm is added on that sim.
				BuffInstanceLooseAndLimberStore bis = bi as BuffInstanceLooseAndLimberStore;
				bis.mAffectedSim = bm.Actor;
				bis.StartRepeatingAlarm(true);
			}

			public override void OnRemoval(BuffManager bm, BuffInstance bi)
			{
				BuffInstanceLooseAndLimberStore bis = bi as BuffInstanceLooseAndLimberStore;

				bis.StartRepeatingAlarm(false);
				bi.Dispose(bm);
			}

			public override BuffInstance CreateBuffInstance()
			{
				return new BuffInstanceLooseAndLimberStore(this, BuffGuid, EffectValue, TimeoutSimMinutes);
			}

			public override bool ShouldBlock(Buff b)
			{
				return base.ShouldBlock(b);
			}

			public class BuffInstanceLooseAndLimberStore : BuffInstance
			{
				public Sim mAffectedSim;

				public BuffInstanceLooseAndLimberStore()
				{
				}

				public BuffInstanceLooseAndLimberStore(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
					: base(buff, buffGuid, effectValue, timeoutCount)
				{
				}

				public override BuffInstance Clone()
				{
					return new BuffInstanceLooseAndLimberStore(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
				}

				/// <summary>
				/// kInvalidHandle means no alarm is running, so starting twice adds only one alarm
				/// and stopping twice removes it only once.
				/// </summary>
				private AlarmHandle mRepeatingAlarm = AlarmHandle.kInvalidHandle;
				internal void StartRepeatingAlarm(bool startAlarm)
				{
					if (startAlarm)
					{
						if (mRepeatingAlarm == AlarmHandle.kInvalidHandle)
						{
							// Repeats every 0.1 sim minutes on the affected sim and is always
							// persisted with it.
							mRepeatingAlarm = mAffectedSim.AddAlarmRepeating(0.1f, TimeUnit.Minutes, UpdateCallback, "Loose and Limber Alarm", AlarmType.AlwaysPersisted);
						}
					}
					else
					{
						if (mRepeatingAlarm != AlarmHandle.kInvalidHandle)
						{
							mAffectedSim.RemoveAlarm(mRepeatingAlarm);
							mRepeatingAlarm = AlarmHandle.kInvalidHandle;
						}
					}
				}

				private void UpdateCallback()
				{
					if (mAffectedSim.BuffManager.HasElement((BuffNames)13271263770231523216UL))
					{
						BuffInstance recharge = mAffectedSim.BuffManager.GetElement((BuffNames)13271263770231523216UL);
						if (recharge.TimeoutCount > 0.0f || recharge.TimeoutCount == -1)
						{
							recharge.mTimeoutCount = -0.1f;
							mAffectedSim.Motives.SetMax(CommodityKind.Recreation);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives the sim the GoodGenes trait while the buff lasts and remembers whether the sim
		/// already had it. Removal takes the trait back at once unless the sim is pregnant; in that
		/// case the kHadAChild listener stays registered and OnNewBaby takes the trait back at the
		/// birth.
		/// </summary>
		public class HighFertilityStore : Buff
		{
			public const ulong mGuid = 11132721365296021531UL;

			public EventListener mNewBabyEventListener;
			public Sim mPregoSim;
			bool mAlreadyHadTrait;

			public HighFertilityStore(BuffData info) : base(info)
			{
			}

			public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
			{
				// if we didn't have the trait we have to take
				// it away when done
				if (bm.Actor.TraitManager.HasElement(TraitNames.GoodGenes))
				{
					mAlreadyHadTrait = true;
				}
				else
				{
					bm.Actor.TraitManager.AddElement(TraitNames.GoodGenes);
				}

				// Add listener to be able to grab the child for to
				// remove the GoodGenes trait
				if (mNewBabyEventListener == null)
				{
					mNewBabyEventListener = EventTracker.AddListener(EventTypeId.kHadAChild, OnNewBaby);
				}
				// Remembered so that OnNewBaby knows whose trait to remove.
				mPregoSim = bm.Actor;
			}

			public override void OnRemoval(BuffManager bm, BuffInstance bi)
			{
				// Without a pregnancy no birth will follow, so stop listening and
				// take back the trait now
				if (mNewBabyEventListener != null && !bm.Actor.SimDescription.IsPregnant)
				{
					EventTracker.RemoveListener(mNewBabyEventListener);
					mNewBabyEventListener = null;
					if (!mAlreadyHadTrait)
					{
						bm.Actor.TraitManager.RemoveElement(TraitNames.GoodGenes);
					}
					mPregoSim = null;
				}
				// The buff instance is disposed on every removal, pregnant or not.
				bi.Dispose(bm);
			}

			public override BuffInstance CreateBuffInstance()
			{
				return new BuffInstanceHighFertilityStore(this, BuffGuid, EffectValue, TimeoutSimMinutes);
			}

			public override bool ShouldBlock(Buff b)
			{
				return base.ShouldBlock(b);
			}

			/// <summary>
			/// Takes back GoodGenes if this buff added it, clears the listener and the sim, and
			/// returns Remove so the event tracker drops the listener.
			/// </summary>
			private ListenerAction OnNewBaby(Event e)
			{
				// Remove the trait after we know we have the child
				if (!mAlreadyHadTrait && mPregoSim != null)
				{
					mPregoSim.TraitManager.RemoveElement(TraitNames.GoodGenes);
				}

				// End listening.
				mNewBabyEventListener = null;
				mPregoSim = null;

				return ListenerAction.Remove;
			}

			/// <summary>
			/// Clone copies the buff, its guid, its effect value and its remaining timeout into a
			/// new instance.
			/// </summary>
			public class BuffInstanceHighFertilityStore : BuffInstance
			{
				public Sim mAffectedSim;
				private AlarmHandle mRepeatingAlarm = AlarmHandle.kInvalidHandle;

				public BuffInstanceHighFertilityStore()
				{
				}

				public BuffInstanceHighFertilityStore(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
					: base(buff, buffGuid, effectValue, timeoutCount)
				{
				}

				public override BuffInstance Clone()
				{
					return new BuffInstanceHighFertilityStore(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
				}
			}
		}

		#endregion

	}

}
