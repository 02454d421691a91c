/*
 * Defines a spell book object and the spell system built around it. Sims read the book to learn
 * spells, review a known spell for a casting bonus, and enchant the book itself, while the other
 * spells are cast from Sim to Sim. Learning and reviewing add a per-Sim CastingStore skill that
 * keeps each spell's progress up to 1 and records which spell carries the review bonus. Completing
 * a spell's learning, or ending a review, grants the MakingMagicBuffStore buff; adding it puts
 * CastSpell on the Sim, and removing it takes CastSpell away and clears the bonus. Casting routes
 * the caster to a two-person jig and rolls a tunable percentage plus any bonus; it may then queue
 * SpellTeleport on another Sim or add the curse buff, whose per-Sim alarm queues
 * SpellUnleashAnimale. Enchanting runs an alarm on the book that flips pages and plays effects
 * until a repeat limit is reached.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using static Sims3.UI.ObjectPicker;
using Vector3 = Sims3.SimIFace.Vector3;
namespace Sims3.Store.Objects
{
    /// <summary>
    /// The book keeps only the enchantment alarm, its firing count and three effect handles; all
    /// spell knowledge lives on each Sim's CastingStore skill and buffs.
    /// </summary>
    [RuntimeExport]
    public class SpellBook : GameObject, ISetObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
    {
        /// <summary>
        /// Key used to look up and add the CastingStore skill in a Sim's SkillManager; GetElement
        /// results are cast to CastingStore, giving null while the Sim lacks the skill.
        /// </summary>
        private const ulong kCastingSkillID = 2305UL;

        /// <summary>
        /// Buff added to Sims by a failed MoodElevatus roll and by a successful UnleashAnimale
        /// cast.
        /// </summary>
        private const ulong kCurseBuffID = 11132721365296055987UL;

        /// <summary>
        /// Buff that gates casting: CastSpell.Run and SpellEnchant's test require it, and both
        /// finishing a spell and ending a review grant it.
        /// </summary>
        private const ulong kMakingMagicBuffID = 11132721365296055977UL;

        private const float kRoutingMinrange = 1f;

        private const float kRoutingMaxrange = 1.5f;

        /// <summary>
        /// ID and SetObjectID return these two fixed values for ISetObject.
        /// </summary>
        private const uint kObjectIdentifier = 1u;

        private const uint kSetIdentifier = 4u;

        /// <summary>
        /// Sound names passed to Audio.StartSound: the learn sound plays when a spell becomes
        /// known, and the other two play after a failed or successful cast.
        /// </summary>
        private const string kLearnSpellSound = "sting_sbook_learn_spell";

        private const string kFailureSound = "sting_sbook_spell_fail";

        private const string kSuccessSound = "sting_sbook_spell_success";

        /// <summary>
        /// Extra buff timeout per spell already known when a learning session starts; with 2 known
        /// spells the Making Magic buff gets its default timeout plus 60.
        /// </summary>
        private const int kLearnSpellTimeBonus = 30;

        /// <summary>
        /// Number of enchantment alarm firings since the last StopEnchantment, which resets it to
        /// 0.
        /// </summary>
        private int mEnchantSpellOccurred;

        /// <summary>
        /// Effect handles are created only while null and are disposed and nulled by StopVFX, so
        /// null means the effect is not playing.
        /// </summary>
        private VisualEffect mEncantmentFog;

        private VisualEffect mBookVisualEffects;

        private VisualEffect mBookPageVisualEffects;

        /// <summary>
        /// kInvalidHandle means no enchantment is running; GetEnvironmentScore reads this, and
        /// StartEnchantmentAlarm checks it so it never adds a second alarm.
        /// </summary>
        private AlarmHandle mAlarmEnchantment = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Prefix that LocalizeString puts in front of every string key of this object.
        /// </summary>
        private static readonly string sLocalizationKey = "Store/Objects/SpellBook:";

        [TunableComment("Probability of Summmoning Spell for creating an occult.  Float chance representing percentage of Success")]
        [Tunable]
        private static float kChanceOfSummonOccult = 10f;

        [TunableComment("Enchant: How long between enchatment animations in Sim minutes")]
        [Tunable]
        public static int kEnchantSpellTimeInbetween = 20;

        [Tunable]
        [TunableComment("Enchant: Max number of times the enchant animation is played on a spellbook")]
        public static int kEnchantSpellMaxRepeat = 10;

        [Tunable]
        [TunableComment("UnleashAnimale: Number of Sim minutes for the cursed sim to play animations")]
        public static int kUnleashAnimaleDuration = 10;

        [Tunable]
        [TunableComment("UnleashAnimale: Probability that the curse will work whenever the curse callback is called on a curse sim. Float chance representing percentage of Success")]
        public static float kUnleashAnimaleCurseSuccess = 60f;

        [TunableComment("SpellSuccess: Chance for Summon Spell to Succeed.  Float chance representing percentage of Success")]
        [Tunable]
        private static float kSpellSuccessSummon = 30f;

        [TunableComment("SpellSuccess: Chance for SummonRelation Spell to Succeed.  Float chance representing percentage of Success")]
        [Tunable]
        private static float kSpellSuccessSummonRelation = 60f;

        [Tunable]
        [TunableComment("SpellSuccess: Chance for MoodElevatus Spell to Succeed.  Float chance representing percentage of Success")]
        private static float kSpellSuccessMoodElevatus = 50f;

        [Tunable]
        [TunableComment("SpellSuccess: Chance for UnleashAnimale Spell to Succeed.  Float chance representing percentage of Success")]
        private static float kSpellSuccessUnleashAnimale = 50f;

        [TunableComment("SpellSuccess: Chance for Enchant Spell to Succeed.  Float chance representing percentage of Success")]
        [Tunable]
        private static float kSpellSuccessEnchant = 30f;

        [TunableComment("Bladder drop value on Spell unleash: Value between -100 to 100 to set the bladder motive for all sims cursed")]
        [Tunable]
        private static float kUnleashBladderDrop = -90f;

        [TunableComment("Sim minutes spent looping the review spells animation. Positive float. Initial GPE default: 10.0f")]
        [Tunable]
        private static float kReviewSpellTime = 10f;

        [TunableComment("Mood Elevatus Spell: Liking increase for all sims int he room")]
        [Tunable]
        private static float kSpellLTRIncrease = 50f;

        [Tunable]
        [TunableComment("Enviroment Score")]
        private static float kEnviromentScore = 50f;

        [Tunable]
        [TunableComment("Bonus Chance for Reviewed Spell.  Float value, GPE default 30.0f")]
        private static float kReviewSpellBonus = 30f;

        [TunableComment("Chance of an Epic Failure when a spell is cast.  Float value, GPE default 30.0f")]
        [Tunable]
        private static float kCastSpellEpicFailureChance = 30f;

        /// <summary>
        /// Prefixes every key with sLocalizationKey, so name "Summon" looks up
        /// "Store/Objects/SpellBook:Summon"; menu names and notifications are built from
        /// SpellType.ToString() this way, so renaming an enum member changes which keys are used.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Registers the three interactions a Sim runs on the book; CastSpell is not added here
        /// because the Making Magic buff puts it on Sims.
        /// </summary>
        public override void OnStartup()
        {
            base.AddInteraction(SpellBook.LearnSpells.Singleton);
            base.AddInteraction(SpellBook.ReviewSpells.Singleton);
            base.AddInteraction(SpellBook.SpellEnchant.Singleton);
            base.OnStartup();
        }

        /// <summary>
        /// Stopping first removes the alarm and disposes all three effects so none outlives the
        /// object.
        /// </summary>
        public override void Dispose()
        {
            this.StopEnchantment();
            base.Dispose();
        }

        /// <summary>
        /// Chooses the failure animation state; with the default 30, about 3 failed casts in 10 use
        /// the epic version.
        /// </summary>
        public static string GetFailureAnimation()
        {
            if (RandomUtil.RandomChance(kCastSpellEpicFailureChance))
            {
                return "EpicFailCastSpell";
            }
            return "FailureCastSpell";
        }

        /// <summary>
        /// Applies delta to the liking between a and b and shows social feedback on b built from
        /// the long-term state before and after; nothing happens when Relationship.Get yields null.
        /// A delta of 0 takes the positive branch.
        /// </summary>
        public static void LTRChange(Sim a, Sim b, float delta)
        {
            Relationship relationship = Relationship.Get(a.SimDescription, b.SimDescription, true);
            if (relationship != null)
            {
                // The state is read on both sides of UpdateLiking so the feedback call receives
                // both the old and the new state.
                LongTermRelationshipTypes previousLTR = relationship.LTR.CurrentLTR;
                relationship.LTR.UpdateLiking(delta);
                LongTermRelationshipTypes currentLTR = relationship.LTR.CurrentLTR;
                if (delta < 0f)
                {
                    SocialComponent.SetSocialFeedback((CommodityTypes)4, b, false, 0, previousLTR, currentLTR);
                    return;
                }
                SocialComponent.SetSocialFeedback((CommodityTypes)5, b, true, 0, previousLTR, currentLTR);
            }
        }

        /// <summary>
        /// Runs on each enchantment alarm firing: plays one page flip on the book's own state
        /// machine, counts the firing and restarts the page lightning effect.
        /// </summary>
        private void EnchantmentSpellCallback()
        {
            StateMachineClient stateMachine = StateMachineClient.Acquire(this, "spellbook_store");
            stateMachine.SetActor("spellBook", this);
            stateMachine.EnterState("spellBook", "EnterPageflip");
            stateMachine.RequestState(false, "spellBook", "ExitPageflip");
            this.mEnchantSpellOccurred++;
            // The page effect is replaced rather than reused so it plays fresh on every flip;
            // StartVFX also creates this effect, so one may already exist on the first firing.
            if (this.mBookPageVisualEffects != null)
            {
                this.mBookPageVisualEffects.Stop();
                this.mBookPageVisualEffects.Dispose();
                this.mBookPageVisualEffects = null;
            }
            this.mBookPageVisualEffects = VisualEffect.Create("store_spellbook_lightning_right");
            this.mBookPageVisualEffects.ParentTo(this, (Slot)831137836u);
            this.mBookPageVisualEffects.Start();
            // The count is checked after incrementing: with the default max of 10, firings 1 to 10
            // continue and the 11th stops the alarm and all effects.
            if (this.mEnchantSpellOccurred > kEnchantSpellMaxRepeat)
            {
                this.StopEnchantment();
            }
        }

        /// <summary>
        /// Effects start at once; the alarm is added only if none exists, firing first at 0 minutes
        /// and then every kEnchantSpellTimeInbetween minutes, and NeverPersisted keeps it out of
        /// saved games.
        /// </summary>
        private void StartEnchantmentAlarm()
        {
            this.StartVFX();
            if (this.mAlarmEnchantment == AlarmHandle.kInvalidHandle)
            {
                this.mAlarmEnchantment = base.AddAlarmRepeating(0f, TimeUnit.Minutes, new AlarmTimerCallback(this.EnchantmentSpellCallback), (float)kEnchantSpellTimeInbetween, TimeUnit.Minutes, "Enchantment Alarm", AlarmType.NeverPersisted);
            }
        }

        /// <summary>
        /// Resets the count, removes the effects and the alarm; each step checks for null or the
        /// invalid handle, so calling it with nothing running does nothing further.
        /// </summary>
        private void StopEnchantment()
        {
            this.mEnchantSpellOccurred = 0;
            this.StopVFX();
            if (this.mAlarmEnchantment != AlarmHandle.kInvalidHandle)
            {
                base.RemoveAlarm(this.mAlarmEnchantment);
                this.mAlarmEnchantment = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Creates whichever of the three enchantment effects is not already playing, all parented
        /// to the same slot on the book; existing ones are left running.
        /// </summary>
        private void StartVFX()
        {
            if (this.mEncantmentFog == null)
            {
                this.mEncantmentFog = VisualEffect.Create("store_spellBook_fog");
                this.mEncantmentFog.ParentTo(this, (Slot)831137836u);
                this.mEncantmentFog.Start();
            }
            if (this.mBookVisualEffects == null)
            {
                this.mBookVisualEffects = VisualEffect.Create("store_spellBook_moons_stars");
                this.mBookVisualEffects.ParentTo(this, (Slot)831137836u);
                this.mBookVisualEffects.Start();
            }
            if (this.mBookPageVisualEffects == null)
            {
                this.mBookPageVisualEffects = VisualEffect.Create("store_spellbook_lightning_right");
                this.mBookPageVisualEffects.ParentTo(this, (Slot)831137836u);
                this.mBookPageVisualEffects.Start();
            }
        }

        /// <summary>
        /// Starts only the moons-and-stars effect shown while a Sim reads or reviews; StopVFX
        /// afterwards removes it along with any others.
        /// </summary>
        private void StartBookFX()
        {
            if (this.mBookVisualEffects == null)
            {
                this.mBookVisualEffects = VisualEffect.Create("store_spellBook_moons_stars");
                this.mBookVisualEffects.ParentTo(this, (Slot)831137836u);
                this.mBookVisualEffects.Start();
            }
        }

        /// <summary>
        /// Stops and disposes each effect and nulls its field, which is what lets StartVFX and
        /// StartBookFX create them again later.
        /// </summary>
        private void StopVFX()
        {
            if (this.mEncantmentFog != null)
            {
                this.mEncantmentFog.Stop();
                this.mEncantmentFog.Dispose();
                this.mEncantmentFog = null;
            }
            if (this.mBookVisualEffects != null)
            {
                this.mBookVisualEffects.Stop();
                this.mBookVisualEffects.Dispose();
                this.mBookVisualEffects = null;
            }
            if (this.mBookPageVisualEffects != null)
            {
                this.mBookPageVisualEffects.Stop();
                this.mBookPageVisualEffects.Dispose();
                this.mBookPageVisualEffects = null;
            }
        }

        /// <summary>
        /// While the enchantment alarm is live the book reports kEnviromentScore (50) for any Sim;
        /// otherwise the base object's score is used.
        /// </summary>
        public override float GetEnvironmentScore(Sim mSim)
        {
            if (this.mAlarmEnchantment != AlarmHandle.kInvalidHandle)
            {
                return kEnviromentScore;
            }
            return base.GetEnvironmentScore(mSim);
        }

        public uint ID
        {
            get
            {
                return kObjectIdentifier;
            }
        }

        public uint SetObjectID
        {
            get
            {
                return kSetIdentifier;
            }
        }
        
        /// <summary>
        /// Sim-to-Sim interaction put on Sims by the Making Magic buff; its definition expands into
        /// one menu entry per known spell, and Run routes to a jig, rolls the chosen spell and
        /// plays success or failure.
        /// </summary>
        private sealed class CastSpell : Interaction<Sim, Sim>
        {
            
            /// <summary>
            /// Each generated definition carries the chosen spell and its menu text; the
            /// Singleton's empty one only serves to generate the per-spell entries.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, SpellBook.CastSpell>
            {
                
                public SpellBook.SpellType spell;
                
                public string MenuText = string.Empty;
                
                public Definition()
                {
                }
                
                public Definition(string text, SpellBook.SpellType spellType)
                {
                    MenuText = text;
                    spell = spellType;
                }
                
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Localization.LocalizeString("Store/Objects/SpellBook:CastSpellMenuPath", new object[0]) + Localization.Ellipsis
					};
                }
                
                /// <summary>
                /// Without the skill no entries appear. Enchant is left out because it is cast on
                /// the book through SpellEnchant; every other spell with progress of 1 or more gets
                /// its own definition, in enum order.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    SpellBook.CastingStore castingStore = actor.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                    if (castingStore == null)
                    {
                        return;
                    }
                    foreach (object obj in Enum.GetValues(typeof(SpellBook.SpellType)))
                    {
                        SpellBook.SpellType spellType = (SpellBook.SpellType)obj;
                        if (spellType != SpellBook.SpellType.Enchant && castingStore.KnowsSpell(spellType))
                        {
                            results.Add(new InteractionObjectPair(new SpellBook.CastSpell.Definition(SpellBook.LocalizeString(actor.IsFemale, ((SpellBook.SpellType)obj).ToString(), new object[0]), (SpellBook.SpellType)obj), iop.Target));
                        }
                    }
                }
                
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return this.MenuText;
                }
                
                /// <summary>
                /// Only two spells can be greyed out: SummonRelation needs at least one
                /// relationship, and UnleashAnimale needs someone besides the caster in the
                /// caster's room. All other spells pass.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (this.spell == SpellBook.SpellType.SummonRelation)
                    {
                        Relationship[] relationships = Relationship.GetRelationships(a);
                        if (relationships.Length == 0)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SpellBook.LocalizeString(a.IsFemale, "SummonRelationNoSims", new object[]
							{
								a
							}));
                            return false;
                        }
                    }
                    else if (this.spell == SpellBook.SpellType.UnleashAnimale)
                    {
                        List<Sim> objectsInRoom = a.LotCurrent.GetObjectsInRoom<Sim>(a.RoomId);
                        // The caster is among the Sims in the room, so a count of 1 means the
                        // caster is alone.
                        if (objectsInRoom.Count <= 1)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SpellBook.LocalizeString(a.IsFemale, "MoodElevatusNoSims", new object[]
							{
								a
							}));
                            return false;
                        }
                    }
                    return true;
                }
                
                /// <summary>
                /// Only SummonRelation shows a picker; other spells use the base behavior. The
                /// picker lists the caster's relations who are currently instantiated, in one tab
                /// with one header column, and lets one row be chosen.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    if (this.spell != SpellBook.SpellType.SummonRelation)
                    {
                        base.PopulatePieMenuPicker(ref parameters, out listObjs, out headers, out NumSelectableRows);
                        return;
                    }
                    NumSelectableRows = 1;
                    List<Sim> list = new List<Sim>();
                    Sim actorSim = parameters.Actor as Sim;
                    SimDescription simDescription = actorSim.SimDescription;
                    foreach (Relationship relationship in Relationship.GetRelationships(simDescription))
                    {
                        SimDescription otherSimDescription = relationship.GetOtherSimDescription(simDescription);
                        Sim createdSim = otherSimDescription.CreatedSim;
                        // Relations without a CreatedSim are left out, since only an instantiated
                        // Sim can be teleported.
                        if (createdSim != null)
                        {
                            list.Add(createdSim);
                        }
                    }
                    headers = new List<HeaderInfo>();
                    listObjs = new List<TabInfo>();
                    headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:LastName", 230));
                    TabInfo tabInfo = new TabInfo("all", Localization.LocalizeString("Ui/Caption/ObjectPicker:All", new object[0]), new List<RowInfo>());
                    foreach (Sim sim in list)
                    {
                        RowInfo rowInfo = new RowInfo(sim, new List<ColumnInfo>());
                        ThumbnailKey thumbnailKey = sim.GetThumbnailKey();
                        rowInfo.ColumnInfo.Add(new ThumbAndTextColumn(thumbnailKey, ((SimDescriptionCore)sim.SimDescription).FullName));
                        tabInfo.RowInfo.Add(rowInfo);
                    }
                    listObjs.Add(tabInfo);
                }
            }
            
            /// <summary>
            /// Jig placed by RouteBeforeCasting; its SimB slot is where summoned Sims and failure
            /// objects appear, and Cleanup destroys it.
            /// </summary>
            public SocialJigTwoPerson mJig;
            
            public static readonly InteractionDefinition Singleton = new SpellBook.CastSpell.Definition();
            
            /// <summary>
            /// Bonus for this cast from GetSpellBonus: kReviewSpellBonus if the spell matches the
            /// last reviewed one, otherwise 0.
            /// </summary>
            private float spellReviewBonus;
            
            /// <summary>
            /// Puff effect created by SpawnRandomObject and disposed in Cleanup.
            /// </summary>
            private VisualEffect mSummonPuffEffect;
            
            /// <summary>
            /// Names from which SpawnRandomObject picks one object to create after a doubly failed
            /// summon.
            /// </summary>
            private static string[] sFailObjectNames = new string[]
			{
				"AshPile",
				"Flamingo",
				"GardenGnome"
			};
            
            /// <summary>
            /// Without the Making Magic buff the cast ends at once with false. A routing failure
            /// also returns before StandardEntry, so no animation or commodity update has started
            /// in either case.
            /// </summary>
            protected override bool Run()
            {
                if (!base.Actor.BuffManager.HasElement(SpellBook.kMakingMagicBuffID))
                {
                    return false;
                }
                SpellBook.CastSpell.Definition definition = base.InteractionDefinition as SpellBook.CastSpell.Definition;
                // flag starts as the routing result and is replaced by the result of the spell
                // method chosen below.
                bool flag = this.RouteBeforeCasting(base.Actor, out this.mJig);
                if (!flag)
                {
                    return flag;
                }
                base.StandardEntry();
                base.EnterStateMachine("spellbook_store", "EnterCastSpell", new string[]
				{
					"x",
					"spellBook"
				});
                base.BeginCommodityUpdates();
                SpellBook.SpellType spell = definition.spell;
                // Read before the switch so each spell method rolls its base chance plus this
                // bonus.
                this.spellReviewBonus = this.GetSpellBonus(spell);
                SpellBook.SpellType spellType = spell;
                switch (spellType)
                {
                    case SpellBook.SpellType.Summon:
                        flag = this.SpellSummon();
                        break;
                    case SpellBook.SpellType.SummonRelation:
                        flag = this.SpellSummonRelation();
                        break;
                    case SpellBook.SpellType.MoodElevatus:
                        flag = this.SpellMoodElevatus();
                        break;
                    case SpellBook.SpellType.UnleashAnimale:
                        flag = this.SpellUnleash();
                        break;
                }
                if (flag)
                {
                    // SummonRelation has no animation state of its own and plays the Summon state;
                    // other spells play the state named after their enum member.
                    string text = spell.ToString();
                    if (text == "SummonRelation")
                    {
                        text = "Summon";
                    }
                    base.AnimateSim(text);
                    base.AnimateSim("SuccessCastSpell");
                    // The notification key is "SpellCast" plus the spell name, e.g.
                    // "SpellCastMoodElevatus".
                    base.Actor.ShowTNSIfSelectable(SpellBook.LocalizeString(base.Actor.IsFemale, "SpellCast" + spell.ToString(), new object[]
					{
						base.Actor
					}), StyledNotification.NotificationStyle.kGameMessagePositive);
                    Audio.StartSound(SpellBook.kSuccessSound);
                }
                else
                {
                    base.AnimateSim(SpellBook.GetFailureAnimation());
                    base.Actor.ShowTNSIfSelectable(SpellBook.LocalizeString(base.Actor.IsFemale, "SpellFail", new object[]
					{
						base.Actor
					}), StyledNotification.NotificationStyle.kGameMessageNegative);
                    // Only summon spells may leave a stray object on failure, and
                    // SpawnRandomObject makes its own roll before creating one.
                    if (spell == SpellBook.SpellType.Summon || spell == SpellBook.SpellType.SummonRelation)
                    {
                        this.SpawnRandomObject();
                    }
                    Audio.StartSound(SpellBook.kFailureSound);
                }
                // Commodity updates end with the cast's result, before the exit animation and
                // StandardExit.
                base.EndCommodityUpdates(flag);
                base.AnimateSim("ExitCastSpell");
                base.StandardExit();
                return flag;
            }
            
            /// <summary>
            /// Looks up the caster's skill and asks for the bonus by the spell's byte value; with
            /// no skill the bonus is 0.
            /// </summary>
            private float GetSpellBonus(SpellBook.SpellType spellSelected)
            {
                SpellBook.CastingStore castingStore = base.Actor.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                if (castingStore == null)
                {
                    return 0f;
                }
                return castingStore.GetSpellReviewBonus((byte)spellSelected);
            }
            
            /// <summary>
            /// Releases the jig and the puff effect if this cast created them, then runs base
            /// cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mSummonPuffEffect != null)
                {
                    this.mSummonPuffEffect.Stop();
                    this.mSummonPuffEffect.Dispose();
                    this.mSummonPuffEffect = null;
                }
                if (this.mJig != null)
                {
                    this.mJig.Destroy();
                    this.mJig = null;
                }
                base.Cleanup();
            }
            
            /// <summary>
            /// One roll decides the whole spell. Every Sim in the caster's room older than child,
            /// the caster included, is then handled: on success each gets the mood buff, a liking
            /// gain of kSpellLTRIncrease and a reaction toward the caster; on failure each is
            /// rolled separately and cursed when that roll fails. Example: 50 + 30 bonus gives an
            /// 80% success.
            /// </summary>
            private bool SpellMoodElevatus()
            {
                bool flag = true;
                if (!RandomUtil.RandomChance(SpellBook.kSpellSuccessMoodElevatus + this.spellReviewBonus))
                {
                    flag = false;
                }
                foreach (Sim sim in base.Actor.LotCurrent.GetObjectsInRoom<Sim>(base.Actor.RoomId))
                {
                    if (sim.SimDescription != null && !sim.SimDescription.ChildOrBelow)
                    {
                        if (flag)
                        {
                            sim.BuffManager.AddElement((BuffNames)344525480263923808L, Origin.None);
                            SpellBook.LTRChange(base.Actor, sim, SpellBook.kSpellLTRIncrease);
                            sim.PlayReaction((ReactionTypes)8, base.Actor, ReactionSpeed.ImmediateWithoutOverlay);
                        }
                        else if (!RandomUtil.RandomChance(SpellBook.kSpellSuccessMoodElevatus))
                        {
                            sim.BuffManager.AddElement(SpellBook.kCurseBuffID, Origin.None);
                        }
                    }
                }
                return flag;
            }
            
            /// <summary>
            /// A failed roll hits only the caster, setting that motive to kUnleashBladderDrop and
            /// returning false. On success every other adult in the room is cursed; those who are
            /// not occult, not created by the GrimReaper service and lack the checked trait also
            /// lose kSpellLTRIncrease liking with the caster and get the motive set.
            /// </summary>
            private bool SpellUnleash()
            {
                if (!RandomUtil.RandomChance(SpellBook.kSpellSuccessUnleashAnimale + this.spellReviewBonus))
                {
                    base.Actor.Motives.SetValue((CommodityKind)17774806, SpellBook.kUnleashBladderDrop);
                    return false;
                }
                foreach (Sim sim in base.Actor.LotCurrent.GetObjectsInRoom<Sim>(base.Actor.RoomId))
                {
                    if (sim != base.Actor && sim.SimDescription != null && !sim.SimDescription.ChildOrBelow)
                    {
                        sim.BuffManager.AddElement(SpellBook.kCurseBuffID, Origin.None);
                        if (!sim.OccultManager.HasAnyOccultType() && !(sim.SimDescription.CreatedByService is GrimReaper) && !sim.HasTrait((TraitNames)2665849625804978880L))
                        {
                            SpellBook.LTRChange(base.Actor, sim, -SpellBook.kSpellLTRIncrease);
                            sim.Motives.SetValue((CommodityKind)17774806, SpellBook.kUnleashBladderDrop);
                        }
                    }
                }
                return true;
            }
            
            /// <summary>
            /// Needs exactly one Sim picked in the picker, then the success roll, then
            /// CanSummonSim, and only then queues SpellTeleport on the picked Sim; any of these
            /// failing returns false, which Run treats as a failed summon.
            /// </summary>
            private bool SpellSummonRelation()
            {
                if (base.SelectedObjects == null || base.SelectedObjects.Count != 1)
                {
                    return false;
                }
                if (!RandomUtil.RandomChance(SpellBook.kSpellSuccessSummonRelation + this.spellReviewBonus))
                {
                    return false;
                }
                Sim sim = base.SelectedObjects[0] as Sim;
                if (!SpellBook.CastSpell.CanSummonSim(base.Actor.SimDescription, sim.SimDescription))
                {
                    return false;
                }
                // The teleport's target spot and facing are taken from the jig's SimB slot, the
                // slot other than the one the caster was routed to.
                SpellBook.SpellTeleport spellTeleport = SpellBook.SpellTeleport.Singleton.CreateInstance(base.Actor, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as SpellBook.SpellTeleport;
                spellTeleport.mPos = this.mJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB);
                spellTeleport.mFwd = this.mJig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB);
                // Success means this instance was not already in the queue and AddNext accepted
                // it; the teleport is placed next rather than run at once, so the cast is counted
                // as successful before the Sim moves.
                return !sim.InteractionQueue.HasInteraction(spellTeleport) && sim.InteractionQueue.AddNext(spellTeleport);
            }
            
            /// <summary>
            /// Called only after a failed summon cast. It rolls the summon chance plus bonus again
            /// and creates an object only when that roll fails: at base 30 with no bonus, 70% of
            /// failed summons leave one. The object starts faded out and fades in over 5 while the
            /// puff effect plays at the slot.
            /// </summary>
            private void SpawnRandomObject()
            {
                if (!RandomUtil.RandomChance(SpellBook.kSpellSuccessSummon + this.spellReviewBonus))
                {
                    GameObject gameObject = GlobalFunctions.CreateObject(RandomUtil.GetRandomStringFromList(SpellBook.CastSpell.sFailObjectNames), this.mJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB), 0, Vector3.UnitZ) as GameObject;
                    gameObject.FadeOut(false, false, 0f);
                    this.mSummonPuffEffect = VisualEffect.Create("store_SpellBookFailSummon");
                    Vector3 positionOfSlot = this.mJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB);
                    Vector3 forwardOfSlot = this.mJig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB);
                    Vector3 upOfSlot = this.mJig.GetUpOfSlot(SocialJigTwoPerson.RoutingSlots.SimB);
                    this.mSummonPuffEffect.SetPosAndOrient(positionOfSlot, forwardOfSlot, upOfSlot);
                    this.mSummonPuffEffect.Start();
                    gameObject.FadeIn(false, 5f);
                }
            }
            
            /// <summary>
            /// With kChanceOfSummonOccult (10%) it first tries to raise a ghost from a random
            /// urnstone whose dead Sim is instantiated, returning true if any exists. Otherwise it
            /// picks a random Sim passing CanSummonSim and queues SpellTeleport. No success
            /// percentage is rolled here; the result depends only on finding a Sim and queueing the
            /// teleport.
            /// </summary>
            private bool SpellSummon()
            {
                if (RandomUtil.RandomChance(SpellBook.kChanceOfSummonOccult))
                {
                    List<Urnstone> list = null;
                    foreach (Urnstone urnstone in Queries.GetObjects<Urnstone>())
                    {
                        // The list is created lazily, so with no urnstones it stays null; the
                        // check below covers both null and empty.
                        if (list == null)
                        {
                            list = new List<Urnstone>();
                        }
                        if (urnstone.DeadSimsDescription != null && urnstone.DeadSimsDescription.CreatedSim != null)
                        {
                            list.Add(urnstone);
                        }
                    }
                    if (list != null && list.Count > 0)
                    {
                        Urnstone randomObjectFromList = RandomUtil.GetRandomObjectFromList<Urnstone>(list);
                        randomObjectFromList.GhostSpawn(false, this.mJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB), base.Actor.LotCurrent, false);
                        return true;
                    }
                }
                // Every Sim living in the world is filtered, so each cast scans the whole
                // population.
                List<SimDescription> list2 = Household.AllSimsLivingInWorld();
                List<SimDescription> list3 = new List<SimDescription>();
                SimDescription actor = base.Actor.SimDescription;
                foreach (SimDescription teleported in list2)
                {
                    if (SpellBook.CastSpell.CanSummonSim(actor, teleported))
                    {
                        list3.Add(teleported);
                    }
                }
                if (list3.Count == 0)
                {
                    return false;
                }
                SimDescription randomObjectFromList2 = RandomUtil.GetRandomObjectFromList<SimDescription>(list3);
                Sim createdSim = randomObjectFromList2.CreatedSim;
                SpellBook.SpellTeleport spellTeleport = SpellBook.SpellTeleport.Singleton.CreateInstance(base.Actor, createdSim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as SpellBook.SpellTeleport;
                spellTeleport.mPos = this.mJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB);
                spellTeleport.mFwd = this.mJig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB);
                return !createdSim.InteractionQueue.HasInteraction(spellTeleport) && createdSim.InteractionQueue.AddNext(spellTeleport);
            }
            
            /// <summary>
            /// Places an invisible jig at the Sim's position and facing, moves it to a nearby spot
            /// the placement search accepts, adds it to the world and routes the Sim to slot A. On
            /// either failure the jig is destroyed and the out value set to null, so a false result
            /// always comes with a null jig.
            /// </summary>
            private bool RouteBeforeCasting(Sim sim, out SocialJigTwoPerson jig)
            {
                Vector3 position = sim.Position;
                Vector3 forwardVector = sim.ForwardVector;
                // Created out of the world and made fully transparent so the search can move it
                // before it is added or seen.
                jig = (GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson_3Unit", ProductVersion.BaseGame) as SocialJigTwoPerson);
                jig.SetOpacity(0f, 0f);
                jig.SetPosition(position);
                jig.SetForward(forwardVector);
                // The strategy flags are passed as the raw value 127; the search updates position
                // and forwardVector in place when it succeeds.
                GlobalFunctions.FindGoodLocationStrategies flags = (GlobalFunctions.FindGoodLocationStrategies)127;
                if (!GlobalFunctions.FindGoodLocationNearby(jig, ref position, ref forwardVector, flags, true))
                {
                    jig.Destroy();
                    jig = null;
                    return false;
                }
                jig.SetPosition(position);
                jig.SetForward(forwardVector);
                jig.AddToWorld();
                Route route = jig.RouteToJigA(sim);
                if (!sim.DoRoute(route))
                {
                    jig.Destroy();
                    jig = null;
                    return false;
                }
                return true;
            }
            
            /// <summary>
            /// Checks on the mini description come first: a dead Sim must be a playable ghost, and
            /// the Sim must be contactable, older than child and not on a free vacation. A full
            /// SimDescription must also be instantiated, not swimming, not the caster, not at
            /// boarding school, valid, allowed by a tourist's head interaction and allowed by
            /// CelebrityManager. A mini description that is not a full one passes after the first
            /// four checks.
            /// </summary>
            private static bool CanSummonSim(SimDescription actor, IMiniSimDescription teleported)
            {
                if (teleported.IsDead && !teleported.IsPlayableGhost)
                {
                    return false;
                }
                if (!teleported.IsContactable)
                {
                    return false;
                }
                if (teleported.ChildOrBelow)
                {
                    return false;
                }
                if (ParentsLeavingTownSituation.IsSimOnFreeVacation(teleported.SimDescriptionId))
                {
                    return false;
                }
                SimDescription simDescription = teleported as SimDescription;
                if (simDescription != null)
                {
                    Sim createdSim = simDescription.CreatedSim;
                    if (createdSim == null)
                    {
                        return false;
                    }
                    if (createdSim.Posture is SwimmingInPool)
                    {
                        return false;
                    }
                    if (actor == simDescription)
                    {
                        return false;
                    }
                    if (simDescription.IsEnrolledInBoardingSchool())
                    {
                        return false;
                    }
                    if (!simDescription.IsValidDescription)
                    {
                        return false;
                    }
                    // For tourist households the interaction at the head of the Sim's queue can
                    // refuse socializing with the caster.
                    if (simDescription.Household != null && simDescription.Household.IsTouristHousehold)
                    {
                        IPreventSocialization preventSocialization = createdSim.InteractionQueue.GetHeadInteraction() as IPreventSocialization;
                        if (preventSocialization != null && !preventSocialization.SocializationAllowed(actor.CreatedSim, simDescription.CreatedSim))
                        {
                            return false;
                        }
                    }
                    if (!CelebrityManager.CanSocialize(actor, simDescription))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        
        /// <summary>
        /// Reads the book to raise one spell's progress toward 1. Progress is written back to the
        /// CastingStore after every session, so leaving early keeps the partial value and the next
        /// session continues from it.
        /// </summary>
        private sealed class LearnSpells : Interaction<Sim, SpellBook>
        {
            
            private sealed class Definition : InteractionDefinition<Sim, SpellBook, SpellBook.LearnSpells>
            {
                
                public SpellBook.SpellType spell;
                
                public string MenuText = string.Empty;
                
                public Definition()
                {
                }
                
                public Definition(string text, SpellBook.SpellType spellType)
                {
                    MenuText = text;
                    spell = spellType;
                }
                
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Localization.LocalizeString("Store/Objects/SpellBook:LearnSpellMenuPath", new object[0]) + Localization.Ellipsis
					};
                }
                
                /// <summary>
                /// A Sim without the skill sees every spell, Enchant included; one with the skill
                /// sees only spells whose progress is below 1.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, SpellBook target, List<InteractionObjectPair> results)
                {
                    SpellBook.CastingStore castingStore = actor.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                    if (castingStore == null)
                    {
                        foreach (object obj in Enum.GetValues(typeof(SpellBook.SpellType)))
                        {
                            results.Add(new InteractionObjectPair(new SpellBook.LearnSpells.Definition(SpellBook.LocalizeString(actor.IsFemale, ((SpellBook.SpellType)obj).ToString(), new object[0]), (SpellBook.SpellType)obj), iop.Target));
                        }
                        return;
                    }
                    foreach (object obj2 in Enum.GetValues(typeof(SpellBook.SpellType)))
                    {
                        SpellBook.SpellType spellType = (SpellBook.SpellType)obj2;
                        if (!castingStore.KnowsSpell(spellType))
                        {
                            results.Add(new InteractionObjectPair(new SpellBook.LearnSpells.Definition(SpellBook.LocalizeString(actor.IsFemale, ((SpellBook.SpellType)obj2).ToString(), new object[0]), (SpellBook.SpellType)obj2), iop.Target));
                        }
                    }
                }
                
                /// <summary>
                /// Adds a whole-number percent once some progress exists: 0.37 floors to 37 and
                /// uses "spellCompleteText" with the menu text and 37, while progress under 0.01
                /// floors to 0 and shows the plain text.
                /// </summary>
                protected override string GetInteractionName(Sim a, SpellBook target, InteractionObjectPair interaction)
                {
                    int num = 0;
                    SpellBook.CastingStore castingStore = a.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                    if (castingStore != null)
                    {
                        num = (int)MathUtils.Floor(castingStore.GetSpellProgress(this.spell) * 100f);
                    }
                    if (num > 0)
                    {
                        return SpellBook.LocalizeString(a.IsFemale, "spellCompleteText", new object[]
						{
							this.MenuText,
							num
						});
                    }
                    return this.MenuText;
                }
                
                /// <summary>
                /// Available while the spell is not yet known, including when the Sim has no skill.
                /// </summary>
                protected override bool Test(Sim a, SpellBook target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    SpellBook.CastingStore castingStore = a.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                    return castingStore == null || !castingStore.KnowsSpell(this.spell);
                }
            }
            
            public static readonly InteractionDefinition Singleton = new SpellBook.LearnSpells.Definition();
            
            /// <summary>
            /// Working progress for this session, copied from the skill at the start and written
            /// back after the loop.
            /// </summary>
            public float mSpellProgress;
            
            private ObjectSound mReadSpellSoundHandle;
            
            /// <summary>
            /// Number of spells already known when the session began; used to lengthen the Making
            /// Magic buff on completion.
            /// </summary>
            private int kLearnedSpellbonus;
            
            protected override bool Run()
            {
                // Routes to the book's reading slot and checks that slot is free; failure ends the
                // interaction before any skill is added.
                if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, (Slot)824351308u))
                {
                    return false;
                }
                // Both skills are added before the CastingStore is fetched below, and that fetch
                // relies on the first one being present.
                if (!base.Actor.SkillManager.HasElement(SpellBook.kCastingSkillID))
                {
                    base.Actor.SkillManager.AddElement((SkillNames)SpellBook.kCastingSkillID);
                }
                if (!base.Actor.SkillManager.HasElement((SkillNames)112L))
                {
                    base.Actor.SkillManager.AddElement((SkillNames)112L);
                }
                // Reading cancels any running enchantment, effects included, before the reading
                // effects start.
                base.Target.StopEnchantment();
                base.StandardEntry();
                base.EnterStateMachine("spellbook_store", "Enter", new string[]
				{
					"x",
					"spellBook"
				});
                SpellBook.LearnSpells.Definition definition = base.InteractionDefinition as SpellBook.LearnSpells.Definition;
                SpellBook.SpellType spell = definition.spell;
                base.BeginCommodityUpdates();
                SpellBook.CastingStore castingStore = base.Actor.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                this.mSpellProgress = castingStore.GetSpellProgress(definition.spell);
                // Counted before the loop, so the spell being learned is not included.
                this.kLearnedSpellbonus = castingStore.GetSpellsLearned();
                ProgressMeter.ShowProgressMeter(base.Actor, this.mSpellProgress, ProgressMeter.GlowType.BlinkToValue);
                base.Target.StartBookFX();
                // The loop sound starts once per interaction and is stopped through Cleanup.
                if (this.mReadSpellSoundHandle == null)
                {
                    this.mReadSpellSoundHandle = new ObjectSound(base.Target.ObjectId, "sbook_read_spell_music_lp");
                    this.mReadSpellSoundHandle.StartLoop();
                }
                base.AnimateSim("LearnReviewSpell");
                // Runs LearnSpellDelegate until one of the exit reasons this value selects occurs;
                // the delegate adds one when progress reaches 1, and other exit reasons such as a
                // cancel also end the loop.
                bool success = base.DoLoop(unchecked((ExitReason)(-5652481)), new InteractionInstance.InsideLoopFunction(this.LearnSpellDelegate), this.mCurrentStateMachine);
                base.Target.StopVFX();
                // Progress is saved whether the loop finished or was interrupted; KnowsSpell then
                // reports true only if it reached 1.
                castingStore.UpdateSpellProgress(spell, this.mSpellProgress);
                if (castingStore.KnowsSpell(spell))
                {
                    base.Actor.ShowTNSIfSelectable(SpellBook.LocalizeString(base.Actor.IsFemale, "SpellLearn" + spell.ToString(), new object[]
					{
						base.Actor
					}), StyledNotification.NotificationStyle.kGameMessagePositive);
                    Audio.StartSound(SpellBook.kLearnSpellSound);
                }
                base.EndCommodityUpdates(success);
                base.AnimateSim("Exit");
                base.StandardExit();
                return success;
            }
            
            /// <summary>
            /// Each call adds 0.01, so a fresh spell needs about 100 calls and one saved at 0.37
            /// about 63. On reaching 1 it clamps, ends the loop, hides the meter and adds the
            /// Making Magic buff with the buff's default timeout plus 30 per spell known
            /// beforehand; e.g. 2 known spells add 60.
            /// </summary>
            private void LearnSpellDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                this.mSpellProgress += 0.01f;
                if (this.mSpellProgress >= 1f)
                {
                    this.mSpellProgress = 1f;
                    base.Actor.AddExitReason((ExitReason)64);
                    ProgressMeter.HideProgressMeter(base.Actor, true);
                    float num = BuffManager.BuffDictionary[SpellBook.kMakingMagicBuffID].TimeoutCount;
                    num += (float)(this.kLearnedSpellbonus * SpellBook.kLearnSpellTimeBonus);
                    base.Actor.BuffManager.AddElement(SpellBook.kMakingMagicBuffID, num, Origin.None);
                }
                ProgressMeter.UpdateProgressMeter(base.Actor, this.mSpellProgress, ProgressMeter.GlowType.GlowToValue);
            }
            
            private void StopLearnSpellSound()
            {
                if (this.mReadSpellSoundHandle != null)
                {
                    this.mReadSpellSoundHandle.Stop();
                    this.mReadSpellSoundHandle.Dispose();
                    this.mReadSpellSoundHandle = null;
                }
            }
            
            /// <summary>
            /// Stopping the sound here covers every way the interaction ends, not only completion.
            /// </summary>
            public override void Cleanup()
            {
                this.StopLearnSpellSound();
                base.Cleanup();
            }
        }
        
        /// <summary>
        /// Rehearses a known spell for kReviewSpellTime; on completion that spell becomes the one
        /// with the casting bonus, and the Sim ends with the Making Magic buff.
        /// </summary>
        private sealed class ReviewSpells : Interaction<Sim, SpellBook>
        {
            
            private sealed class Definition : InteractionDefinition<Sim, SpellBook, SpellBook.ReviewSpells>
            {
                
                public SpellBook.SpellType spell;
                
                public string MenuText = string.Empty;
                
                public Definition()
                {
                }
                
                public Definition(string text, SpellBook.SpellType spellType)
                {
                    MenuText = text;
                    spell = spellType;
                }
                
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
					{
						Localization.LocalizeString("Store/Objects/Spellbook:ReviewSpellMenuPath", new object[0]) + Localization.Ellipsis
					};
                }
                
                /// <summary>
                /// Lists only spells with progress of 1 or more, Enchant included; a Sim without
                /// the skill gets no entries.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, SpellBook target, List<InteractionObjectPair> results)
                {
                    SpellBook.CastingStore castingStore = actor.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                    if (castingStore == null)
                    {
                        return;
                    }
                    foreach (object obj in Enum.GetValues(typeof(SpellBook.SpellType)))
                    {
                        SpellBook.SpellType spellType = (SpellBook.SpellType)obj;
                        if (castingStore.KnowsSpell(spellType))
                        {
                            results.Add(new InteractionObjectPair(new SpellBook.ReviewSpells.Definition(SpellBook.LocalizeString(actor.IsFemale, ((SpellBook.SpellType)obj).ToString(), new object[0]), (SpellBook.SpellType)obj), iop.Target));
                        }
                    }
                }
                
                protected override string GetInteractionName(Sim a, SpellBook target, InteractionObjectPair interaction)
                {
                    return this.MenuText;
                }
                
                protected override bool Test(Sim a, SpellBook target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            
            public static readonly InteractionDefinition Singleton = new SpellBook.ReviewSpells.Definition();
            
            protected override bool Run()
            {
                if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, (Slot)824351308u))
                {
                    return false;
                }
                if (!base.Actor.SkillManager.HasElement(SpellBook.kCastingSkillID))
                {
                    base.Actor.SkillManager.AddElement((SkillNames)SpellBook.kCastingSkillID);
                }
                if (!base.Actor.SkillManager.HasElement((SkillNames)112L))
                {
                    base.Actor.SkillManager.AddElement((SkillNames)112L);
                }
                base.Target.StopEnchantment();
                base.StandardEntry();
                base.EnterStateMachine("spellbook_store", "Enter", new string[]
				{
					"x",
					"spellBook"
				});
                base.BeginCommodityUpdates();
                base.Target.StartBookFX();
                base.AnimateSim("LearnReviewSpell");
                // The loop gets no state machine argument, and ReviewSpellDelegate ends it by
                // elapsed loop time alone.
                bool flag = base.DoLoop(unchecked((ExitReason)(-5652481)), new InteractionInstance.InsideLoopFunction(this.ReviewSpellDelegate), null);
                if (flag)
                {
                    SpellBook.ReviewSpells.Definition definition = base.InteractionDefinition as SpellBook.ReviewSpells.Definition;
                    SpellBook.CastingStore castingStore = base.Actor.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                    if (castingStore != null)
                    {
                        SpellBook.SpellType spell = definition.spell;
                        // Only one spell holds the bonus at a time, so this replaces any earlier
                        // reviewed spell; the value is passed as a byte, e.g. MoodElevatus as 2.
                        castingStore.UpdateBonusForSpell((byte)definition.spell);
                        base.Actor.ShowTNSIfSelectable(SpellBook.LocalizeString(base.Actor.IsFemale, "SpellReview" + spell.ToString(), new object[]
						{
							base.Actor
						}), StyledNotification.NotificationStyle.kGameMessagePositive);
                    }
                }
                // StopVFX also runs in Cleanup, so the effects are removed even when this line is
                // not reached.
                base.Target.StopVFX();
                base.EndCommodityUpdates(flag);
                base.AnimateSim("Exit");
                base.StandardExit();
                // Added after StandardExit whatever the loop's result, so an interrupted review
                // still grants the buff and, through it, CastSpell.
                base.Actor.BuffManager.AddElement(SpellBook.kMakingMagicBuffID, Origin.None);
                return flag;
            }
            
            /// <summary>
            /// Adds the exit reason once the loop's mLifeTime reaches kReviewSpellTime, 10 by
            /// default.
            /// </summary>
            private void ReviewSpellDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime >= SpellBook.kReviewSpellTime)
                {
                    base.Actor.AddExitReason((ExitReason)64);
                }
            }
            
            public override void Cleanup()
            {
                base.Target.StopVFX();
                base.Cleanup();
            }
        }
        
        /// <summary>
        /// Queued on a summoned Sim by the summon spells with mPos and mFwd already set; Run moves
        /// the Sim there instantly instead of routing.
        /// </summary>
        private sealed class SpellTeleport : Interaction<Sim, Sim>
        {
            
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, SpellBook.SpellTeleport>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return SpellBook.LocalizeString(actor.IsFemale, "SpellTeleport", new object[0]);
                }
            }
            
            public static readonly InteractionDefinition Singleton = new SpellBook.SpellTeleport.Definition();
            
            public Vector3 mPos;
            
            public Vector3 mFwd;
            
            /// <summary>
            /// Greets the Sim on the target's lot when possible, turns it to mFwd and teleports it
            /// to mPos; with kCastSpellEpicFailureChance (30%) it then switches to its first
            /// swimwear outfit, and it always plays a reaction toward the target.
            /// </summary>
            protected override bool Run()
            {
                base.StandardEntry();
                base.Target.GreetSimOnMyLotIfPossible(base.Actor);
                base.Actor.SetForward(this.mFwd);
                Terrain.Teleport(base.Actor, this.mPos, null, false, true, true, true, true);
                SimOutfit outfit = base.Actor.SimDescription.GetOutfit(OutfitCategories.Swimwear, 0);
                if (RandomUtil.RandomChance(SpellBook.kCastSpellEpicFailureChance))
                {
                    base.Actor.SwitchToOutfitWithHiding(OutfitCategories.Swimwear, outfit, 0);
                }
                base.Actor.PlayReaction((ReactionTypes)143, base.Target, ReactionSpeed.AfterInteraction);
                base.StandardExit();
                return true;
            }
        }
        
        /// <summary>
        /// Casts Enchant on the book itself: routes to a ring 1 to 1.5 from the book's floor
        /// position within the book's room, facing it, then rolls kSpellSuccessEnchant; success
        /// starts the enchantment alarm and effects.
        /// </summary>
        private sealed class SpellEnchant : Interaction<Sim, SpellBook>
        {
            
            private sealed class Definition : InteractionDefinition<Sim, SpellBook, SpellBook.SpellEnchant>
            {
                /// <summary>
                /// Offered only to Sims who know Enchant and currently have the Making Magic buff.
                /// </summary>
                protected override bool Test(Sim a, SpellBook target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    SpellBook.CastingStore castingStore = a.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                    return castingStore != null && castingStore.KnowsSpell(SpellBook.SpellType.Enchant) && a.BuffManager.HasElement(SpellBook.kMakingMagicBuffID);
                }
                
                protected override string GetInteractionName(Sim actor, SpellBook target, InteractionObjectPair iop)
                {
                    return SpellBook.LocalizeString(actor.IsFemale, "Enchant", new object[0]);
                }
            }
            
            public static readonly InteractionDefinition Singleton = new SpellBook.SpellEnchant.Definition();
            
            protected override bool Run()
            {
                Vector3 positionOnFloor = base.Target.PositionOnFloor;
                Route route = base.Actor.CreateRoute();
                route.PlanToPointRadialRange(positionOnFloor, 1f, 1.5f, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.TowardsObject, base.Target.LotCurrent.LotId, new int[]
				{
					base.Target.RoomId
				});
                if (!base.Actor.DoRoute(route))
                {
                    return false;
                }
                // The skills are ensured here as in the reading interactions, though the test
                // above already requires the casting skill.
                if (!base.Actor.SkillManager.HasElement(SpellBook.kCastingSkillID))
                {
                    base.Actor.SkillManager.AddElement((SkillNames)SpellBook.kCastingSkillID);
                }
                if (!base.Actor.SkillManager.HasElement((SkillNames)112L))
                {
                    base.Actor.SkillManager.AddElement((SkillNames)112L);
                }
                // Any running enchantment is stopped first, so a success restarts the count from 0
                // and a failure leaves the book unenchanted.
                base.Target.StopEnchantment();
                base.StandardEntry();
                base.BeginCommodityUpdates();
                base.EnterStateMachine("spellbook_store", "EnterCastSpell", new string[]
				{
					"x",
					"spellBook"
				});
                bool flag = true;
                if (RandomUtil.RandomChance(SpellBook.kSpellSuccessEnchant))
                {
                    base.AnimateSim("Enchant");
                    // Started between the two animations, so the effects begin during the cast.
                    base.Target.StartEnchantmentAlarm();
                    base.AnimateSim("SuccessCastSpell");
                    base.Actor.ShowTNSIfSelectable(SpellBook.LocalizeString(base.Actor.IsFemale, "SpellCastEnchant", new object[]
					{
						base.Actor
					}), StyledNotification.NotificationStyle.kGameMessagePositive);
                }
                else
                {
                    flag = false;
                    base.AnimateSim(SpellBook.GetFailureAnimation());
                    base.Actor.ShowTNSIfSelectable(SpellBook.LocalizeString(base.Actor.IsFemale, "SpellFail", new object[]
					{
						base.Actor
					}), StyledNotification.NotificationStyle.kGameMessagePositive);
                }
                base.EndCommodityUpdates(flag);
                base.AnimateSim("ExitCastSpell");
                base.StandardExit();
                return flag;
            }
        }
        
        /// <summary>
        /// Self-targeted interaction that a curse alarm queues on a cursed Sim; it only plays the
        /// unleash reaction animation and always returns true.
        /// </summary>
        private sealed class SpellUnleashAnimale : Interaction<Sim, Sim>
        {
            
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, SpellBook.SpellUnleashAnimale>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return SpellBook.LocalizeString(actor.IsFemale, "UnleashAnimale", new object[0]);
                }
            }
            
            public static readonly InteractionDefinition Singleton = new SpellBook.SpellUnleashAnimale.Definition();
            
            protected override bool Run()
            {
                base.StandardEntry();
                base.EnterStateMachine("spellbook_store", "EnterUnleash", new string[]
				{
					"x",
					"spellBook"
				});
                base.BeginCommodityUpdates();
                base.AnimateSim("UnleashReaction");
                base.EndCommodityUpdates(true);
                base.AnimateSim("ExitUnleash");
                base.StandardExit();
                return true;
            }
        }
        
        /// <summary>
        /// The byte values 0 to 4 in this order are what ExportContent saves and what the review
        /// bonus stores, and the order also sets menu order; reordering or inserting members
        /// changes the meaning of saved data.
        /// </summary>
        public enum SpellType : byte
        {
            
            Summon,
            
            SummonRelation,
            
            MoodElevatus,
            
            UnleashAnimale,
            
            Enchant
        }
        
        /// <summary>
        /// Buff whose presence gives a Sim the CastSpell menu.
        /// </summary>
        public class MakingMagicBuffStore : Buff
        {
            
            /// <summary>
            /// Instance type that adds CastSpell back when loaded, so a Sim carrying the buff in
            /// loaded data gets the interaction just like one receiving it through OnAddition.
            /// </summary>
            public class BuffInstanceCasting : BuffInstance
            {
                
                public BuffInstanceCasting()
                {
                }
                
                public BuffInstanceCasting(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
                {
                }
                
                /// <summary>
                /// Copies buff, id, effect value and remaining timeout into a new instance of this
                /// same type, so copies keep the load behavior.
                /// </summary>
                public override BuffInstance Clone()
                {
                    return new SpellBook.MakingMagicBuffStore.BuffInstanceCasting(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
                }
                
                public override bool OnLoadFixup(Sim actor)
                {
                    actor.AddInteraction(SpellBook.CastSpell.Singleton, true);
                    return base.OnLoadFixup(actor);
                }
            }
            
            public MakingMagicBuffStore(Buff.BuffData info) : base(info)
            {
            }
            
            /// <summary>
            /// Adds CastSpell to the Sim; with no actor the buff adds nothing.
            /// </summary>
            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                if (bm.Actor != null)
                {
                    bm.Actor.AddInteraction(SpellBook.CastSpell.Singleton, true);
                }
            }
            
            /// <summary>
            /// Takes CastSpell away and resets the review bonus to -1, which matches no spell, so a
            /// reviewed spell's bonus lasts only until this buff ends.
            /// </summary>
            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                if (bm.Actor != null)
                {
                    bm.Actor.RemoveInteractionByType(SpellBook.CastSpell.Singleton);
                    SpellBook.CastingStore castingStore = bm.Actor.SkillManager.GetElement(SpellBook.kCastingSkillID) as SpellBook.CastingStore;
                    if (castingStore != null)
                    {
                        castingStore.UpdateBonusForSpell(-1);
                    }
                }
            }
            
            /// <summary>
            /// Creates the casting instance with the buff's default timeout; LearnSpellDelegate
            /// supplies its own longer timeout through AddElement instead.
            /// </summary>
            public override BuffInstance CreateBuffInstance()
            {
                return new SpellBook.MakingMagicBuffStore.BuffInstanceCasting(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
            }
        }
        
        /// <summary>
        /// The buff object is shared by all Sims with this buff, so the alarms are kept in a
        /// dictionary keyed by Sim.
        /// </summary>
        public class CursedBuffStore : Buff
        {
            
            private Dictionary<Sim, AlarmHandle> mUnleashAlarms = new Dictionary<Sim, AlarmHandle>();
            
            public CursedBuffStore(Buff.BuffData info) : base(info)
            {
            }
            
            /// <summary>
            /// Each cursed Sim gets its own alarm, kept per Sim on the buff object; the key check
            /// keeps a second addition on the same Sim from starting a second alarm.
            /// </summary>
            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                // curseSim is captured by the anonymous delegate, so each alarm calls back with
                // its own Sim; the period reuses kEnchantSpellTimeInbetween, and AlwaysPersisted
                // keeps the alarm in saves.
                Sim curseSim = bm.Actor;
                if (!this.mUnleashAlarms.ContainsKey(curseSim))
                {
                    this.mUnleashAlarms[curseSim] = curseSim.AddAlarmRepeating(0f, TimeUnit.Minutes, new AlarmTimerCallback(delegate { this.UnleashedCallback(curseSim); }), (float)SpellBook.kEnchantSpellTimeInbetween, TimeUnit.Minutes, "Enchantment Alarm", AlarmType.AlwaysPersisted);
                }
            }
            
            /// <summary>
            /// Removes the Sim's alarm and its dictionary entry; a Sim with no entry is ignored.
            /// </summary>
            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                AlarmHandle handle;
                if (this.mUnleashAlarms.TryGetValue(bm.Actor, out handle))
                {
                    bm.Actor.RemoveAlarm(handle);
                    this.mUnleashAlarms.Remove(bm.Actor);
                }
            }
            
            /// <summary>
            /// Each firing does nothing while the Sim sleeps or works, or when the
            /// kUnleashAnimaleCurseSuccess roll (60%) fails. Otherwise SpellUnleashAnimale is
            /// created with the Sim as both actor and target, lowered from RequiredNPCBehavior
            /// priority and placed next in the queue.
            /// </summary>
            private void UnleashedCallback(Sim curseSim)
            {
                if (curseSim.IsSleeping || curseSim.IsAtWork || !RandomUtil.RandomChance(SpellBook.kUnleashAnimaleCurseSuccess))
                {
                    return;
                }
                SpellBook.SpellUnleashAnimale spellUnleashAnimale = SpellBook.SpellUnleashAnimale.Singleton.CreateInstance(curseSim, curseSim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, true) as SpellBook.SpellUnleashAnimale;
                spellUnleashAnimale.LowerPriority();
                curseSim.InteractionQueue.AddNext(spellUnleashAnimale);
            }
        }
        
        /// <summary>
        /// Skill that stores each spell's learning progress, where 1 or more means known, and the
        /// single spell that has the review bonus; it also saves and loads that progress.
        /// </summary>
        public class CastingStore : Skill
        {
            
            /// <summary>
            /// Property keys for ExportContent and ImportContent; the first equals GetSkillHash's
            /// value. Changing any of them means previously saved data is no longer found under its
            /// key.
            /// </summary>
            private const uint kIDHashSpellcastingSkill = 199192888u;
            
            private const uint kIDSpellProgressCountDictionarySize = 199192889u;
            
            private const uint kIDSpelltype = 199192896u;
            
            private const uint kIDSpellprogress = 199192897u;
            
            /// <summary>
            /// Null until the first UpdateSpellProgress or a load with nonzero entries; KnowsSpell
            /// and GetSpellProgress treat null as no progress.
            /// </summary>
            public Dictionary<SpellBook.SpellType, float> SpellProgress;
            
            /// <summary>
            /// -1 means no spell has the review bonus; otherwise it holds a spell's byte value.
            /// </summary>
            private int mSpellBoosted = -1;
            
            public CastingStore(SkillNames guid) : base(guid)
            {
            }
            
            private CastingStore()
            {
            }
            
            /// <summary>
            /// The copy gets a new empty progress dictionary, so a cloned skill starts with no
            /// spell progress.
            /// </summary>
            public override Skill Clone(SimDescription owner)
            {
                SpellBook.CastingStore castingStore = base.Clone(owner) as SpellBook.CastingStore;
                castingStore.SpellProgress = new Dictionary<SpellBook.SpellType, float>();
                return castingStore;
            }
            
            /// <summary>
            /// Takes the other skill's dictionary object itself, not a copy, so both skills then
            /// share it.
            /// </summary>
            public override void MergeTravelData(Skill skill)
            {
                base.MergeTravelData(skill);
                SpellBook.CastingStore castingStore = skill as SpellBook.CastingStore;
                this.SpellProgress = castingStore.SpellProgress;
            }
            
            /// <summary>
            /// Known means a stored progress of at least 1; a missing entry or a null dictionary
            /// means not known.
            /// </summary>
            public bool KnowsSpell(SpellBook.SpellType spellType)
            {
                float num = 0f;
                return this.SpellProgress != null && this.SpellProgress.TryGetValue(spellType, out num) && num >= 1f;
            }
            
            /// <summary>
            /// Returns 0 for a null dictionary or a spell with no entry.
            /// </summary>
            public float GetSpellProgress(SpellBook.SpellType spellType)
            {
                if (this.SpellProgress == null)
                {
                    return 0f;
                }
                float result = 0f;
                this.SpellProgress.TryGetValue(spellType, out result);
                return result;
            }
            
            /// <summary>
            /// Creates the dictionary when needed, then overwrites or adds the entry with the value
            /// as given, e.g. 0.37 stays 0.37.
            /// </summary>
            public void UpdateSpellProgress(SpellBook.SpellType spellType, float progress)
            {
                if (this.SpellProgress == null)
                {
                    this.SpellProgress = new Dictionary<SpellBook.SpellType, float>();
                }
                float num = 0f;
                if (this.SpellProgress.TryGetValue(spellType, out num))
                {
                    this.SpellProgress[spellType] = progress;
                    return;
                }
                this.SpellProgress.Add(spellType, progress);
            }
            
            public void UpdateBonusForSpell(int spellboosted)
            {
                this.mSpellBoosted = spellboosted;
            }
            
            /// <summary>
            /// Compares the stored byte value with spellType: after reviewing MoodElevatus (2),
            /// casting it gets kReviewSpellBonus (30) and any other spell gets 0.
            /// </summary>
            public float GetSpellReviewBonus(int spellType)
            {
                if (this.mSpellBoosted == spellType)
                {
                    return SpellBook.kReviewSpellBonus;
                }
                return 0f;
            }
            
            /// <summary>
            /// Counts entries with progress of at least 1, the same test KnowsSpell uses.
            /// </summary>
            public int GetSpellsLearned()
            {
                int num = 0;
                foreach (float num2 in this.SpellProgress.Values)
                {
                    if (num2 >= 1f)
                    {
                        num++;
                    }
                }
                return num;
            }
            
            public override uint GetSkillHash()
            {
                return 199192888u;
            }
            
            /// <summary>
            /// Writes the base skill data and the count, then one child per dictionary entry holding
            /// the spell type as a byte and its progress as a float; no count is written when the
            /// dictionary is null, and ImportContent then reads a count of 0.
            /// </summary>
            public override bool ExportContent(IPropertyStreamWriter writer)
            {
                base.ExportContent(writer);
                if (this.SpellProgress != null)
                {
                    writer.WriteInt32(199192889u, this.SpellProgress.Count);
                    uint num = 0u;
                    foreach (KeyValuePair<SpellBook.SpellType, float> keyValuePair in this.SpellProgress)
                    {
                        // Children are numbered from 0 in enumeration order, which is the index
                        // range ImportContent walks up to the saved count.
                        IPropertyStreamWriter propertyStreamWriter = writer.CreateChild(num++);
                        propertyStreamWriter.WriteByte(199192896u, (byte)keyValuePair.Key);
                        propertyStreamWriter.WriteFloat(199192897u, keyValuePair.Value);
                        writer.CommitChild();
                    }
                }
                return true;
            }
            
            /// <summary>
            /// Reads the count, 0 if absent, and children 0 to count-1, skipping missing children
            /// and entries with zero progress. Entries are added to any dictionary already present,
            /// and a spell type that is already a key makes Dictionary.Add throw.
            /// </summary>
            public override bool ImportContent(IPropertyStreamReader reader)
            {
                base.ImportContent(reader);
                int count;
                reader.ReadInt32(199192889u, out count, 0);
                for (uint num = 0u; num < count; num += 1u)
                {
                    IPropertyStreamReader child = reader.GetChild(num);
                    if (child != null)
                    {
                        byte b;
                        child.ReadByte(199192896u, out b, 0);
                        float value;
                        child.ReadFloat(199192897u, out value, 0f);
                        // A zero progress is not stored, so that spell has no entry, which
                        // GetSpellProgress reports as 0 anyway.
                        if (value != 0f)
                        {
                            if (this.SpellProgress == null)
                            {
                                this.SpellProgress = new Dictionary<SpellBook.SpellType, float>();
                            }
                            this.SpellProgress.Add((SpellBook.SpellType)b, value);
                        }
                    }
                }
                return true;
            }
        }
    }
}
