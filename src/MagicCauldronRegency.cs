/*
 * Defines a store cauldron whose inventory holds up to kMaxObjectsInCauldron items that Sims brew
 * into potions, conjure into, enchant and drink from. BrewPotion compares the inventory with a
 * static recipe table built once from the tunable type and ID lists, then sets mPotionToCreate and
 * mPotionStrenthToCreate and raises mIsPotionServed. DrinkPotion reads those fields, applies the
 * effect and counts drinks in mPotionServings, clearing the potion when the servings run out.
 * Conjure adds items missing from partly met recipes, or random ones. Visual effects, the light
 * and two cooldown alarms follow this state, and export/import carries it across.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Objects.ShelvesStorage;
using Sims3.Gameplay.Objects.Spawners;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ActorSystems.Teens;
using Queries = Sims3.Gameplay.Queries;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Responder=Sims3.UI.Responder;
using Sims3.Store.Objects;
using RemovedItemReasonEnum=Sims3.Gameplay.UI.HudModel.RemovedItemReasonEnum;
using GameStates=Sims3.UI.GameStates;
using HudModel=Sims3.Gameplay.UI.HudModel;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public partial class MagicCauldronRegency : GameObject, ISetObject, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
    {
        #region Tuning Vale
        /// <summary>
        /// Prefix for every localization key; LocalizeString appends a name, so "Enchant" is looked
        /// up as "Store/Objects/MagicCauldron:Enchant".
        /// </summary>
        private static readonly string sLocalizationKey = "Store/Objects/MagicCauldron:";

        /// <summary>
        /// Percent chance used by SpellEnchant.Run; with 30, about three casts in ten enchant the
        /// cauldron and the rest play the failure animation and return false.
        /// </summary>
        [Tunable]
        [TunableComment("SpellSuccess: Chance for Enchant Spell to Succeed on the cauldron.  Float chance representing percentage of Success")]
        static float kSpellSuccessEnchant = 30f;

        /// <summary>
        /// Capacity given to the InventoryComponent in OnStartup; Conjure's test and
        /// CreateConjureItems also compare NumItemsStored against it, so changing it moves all
        /// three limits together.
        /// </summary>
        [Tunable]
        [TunableComment("Maximum number of objects that can be placed in the cauldron.")]
        public static int kMaxObjectsInCauldron = 3;

        /// <summary>
        /// Duration passed to both FadeOut and FadeIn in DoTeleport; the move to the destination
        /// happens between the two fades.
        /// </summary>
        [TunableComment("Fade in and out duration. Positive float. Initial GPE Default: 2f")]
        [Tunable]
        static float kFadeInAndOutTimeForTeleportation = 2f;

        /// <summary>
        /// Sim minutes between PotionCallback runs of the nonsense buff; StartRepeatingAlarm uses
        /// it as the period of its repeating alarm.
        /// </summary>
        [Tunable]
        [TunableComment("NonsensePotion: Time for the effect of the nonsense potion to repeat. SimMinues.  Intial GPE default 20")]
        public static int kNonsensePotionRepeatTime = 20;

        /// <summary>
        /// BrewPotionDelegate ends the brew loop once the loop lifetime goes past this value.
        /// </summary>
        [Tunable]
        [TunableComment("Brew potion: Time Time for Brew loop animation to play . SimMinutes.  Intial GPE default 10")]
        public static int kBrewPotionTime = 10;

        /// <summary>
        /// Returned by GetEnvironmentScore in place of the base score while the enchanted effect
        /// exists.
        /// </summary>
        [Tunable]
        [TunableComment("Enviroment Score")]
        static float kEnviromentScore = 50f;

        /// <summary>
        /// ValidateRemainingServigs compares the serving count after a drink against these limits;
        /// with 3, the first two drinks keep the potion and the third empties the cauldron.
        /// </summary>
        [Tunable]
        [TunableComment("Teleport Powerfull potion drink number.  Number of times you can drink a potion before it dissapears.")]
        public static int kMaxDrinksPerTeleportPowerPotion = 3;
        [Tunable]
        [TunableComment("Sparkle Powerfull potion drink number.  Number of times you can drink a potion before it dissapears.")]
        public static int kMaxDrinksPerSparklePowerPotion = 3;

        [Tunable]
        [TunableComment("Libre Powerfull potion drink number.  Number of times you can drink a potion before it dissapears.")]
        public static int kMaxDrinksPerLibrePowerPotion = 3;

        /// <summary>
        /// Nonsense potions share this one limit; with 5, the fifth drink reaches it and clears the
        /// potion.
        /// </summary>
        [Tunable]
        [TunableComment("Nonosense potion drink number.  Number of times you can drink a potion before it dissapears.")]
        public static int kMaxDrinksPerNonsensePotion = 5;

        /// <summary>
        /// Hours until the alarm armed in StartEnchantmentVFX calls StopEnchantmentVFX and the
        /// environment bonus ends.
        /// </summary>
        [Tunable]
        [TunableComment("Enchantment Effect Duration.  time until the enchantment dissapears by itself.  Simhours. GPE default 5.0f.")]
        public static float kEnchantmentCooldownTime = 5.0f;

        /// <summary>
        /// Hours until the alarm armed in StartBrewVFX calls StopBrewVFX, which also discards a
        /// potion nobody has finished.
        /// </summary>
        [Tunable]
        [TunableComment("Brew Effect Duration.  time until the enchantment dissapears by itself.  Simhours. GPE default 3.0f")]
        public static float kBrewCooldownTime = 3.0f;

        /// <summary>
        /// Read in groups of three by InitPotionRecipes: entries 0 to 2 form the Teleport recipe, 3
        /// to 5 Sparkle, 6 to 8 Libre, each paired by index with StrongPotionIDList. The entries
        /// are rewritten in place into full type names with an assembly. If this array and the ID
        /// list differ in length, no recipes are built at all.
        /// </summary>
        [Tunable, TunableComment("List of strong Types")]
        public static string[] StrongPotionTypeList = { "Insect.Terrarium", 
		                                                "FoodObjects.LifeFruit",
														"Spawners.Gem", 
														"Insect.Terrarium", 
														"Fishing.Fish", 
														"Spawners.Gem", 
														"Spawners.Gem", 
														"Spawners.Metal", 
														"Fishing.Fish" };

        /// <summary>
        /// Instance names that strong recipes match against ObjectInstanceName; index i goes with
        /// StrongPotionTypeList[i], so the Teleport recipe needs a Terrarium named "ButterflyKite",
        /// a LifeFruit named "Lifefruit" and a Gem named "Crazy".
        /// </summary>
        [Tunable, TunableComment("List of strong Potion IDs")]
        public static string[] StrongPotionIDList = { "ButterflyKite", 
		                                                "Lifefruit", 
														"Crazy", "BeetleRainbow", 
														"RainbowTrout", 
														"Rainbow", "Diamond", 
														"Gold",
														"BlackGoldfish" };
        /// <summary>
        /// Each entry becomes its own nonsense recipe, assigned to PotionType values from Ravaged
        /// onward in list order: Ingredient gives Ravaged, Fish Unquenchable, Terrarium VainGlory,
        /// Metal Compulsive, Gem WarmFuzzy and Rock Waiting. These entries are also rewritten in
        /// place into full type names.
        /// </summary>
        [Tunable]
        [TunableComment("List of nonsense Types")]
        public static string[] NonsensePotionTypeList = { "FoodObjects.Ingredient",
														"Fishing.Fish", 
														"Insect.Terrarium", 
														"Spawners.Metal", 
														"Spawners.Gem", 
														"Spawners.Rock" };

        /// <summary>
        /// Paired by index with NonsensePotionTypeList. Common recipes ignore the ID when matching,
        /// so these names only appear in the missing lists Conjure collects; none has a case in
        /// CreateConjureItems, so picking one leads to a random item instead.
        /// </summary>
        [Tunable, TunableComment("List of nonsense potion IDs")]
        public static string[] NonsensePotionIDList = { "Ingredient", 
		                                                "Fish", 
														"Butterfly", 
														"Metal", 
														"Gem", 
														"Rock" };

        /// <summary>
        /// Rows are indexed by the integer value of the alchemy ingredient type. When a known
        /// alchemy recipe asks for "Any" item of a type the cauldron lacks, the second
        /// IsInCauldronInventory adds a random name from that type's row to the missing list. A
        /// name here only yields an item if CreateConjureItems has a case for it.
        /// </summary>
        public static string[][] AlchemyIDList =  new string[7][]
        {
            new string[9]
            {
                "Wolfsbane",
                "BeesWax",				
                "Red Valerian",
                "Mandrake",				
                "Apple",
                "Honey",				
                "Hot Dogs",				
                "Mycenas",
                "Glow Orbs"
            },
            new string[8]
            {
                "RainbowTrout",
                "Angelfish",				
                "FairyDamsel",
                "LuminousSalamander",
                "Vampirefish",
                "Toad",
                "Jellyfish",
                "RedHerring" 
            },
            new string[3]
            {
                "ButterflyMonarch",				
                "BeetleCockroach",
                "BeetleRhino"
            },
            new string[9]
            {
                "Emerald",
                "Sunstone",				
                "Moonstone",
                "Bloodstone",
                "Diamond",
                "Yellow",				
                "Tanzanite",
                "Ruby",				
                "Smoky"
            },
            new string[1]
            {
                ""
            },
            new string[1]
            {
                "Gold"
            },
            new string[2]
            {
                "Spotlight Mushrooms",
                "Red Toadstools"
            }
        };

        /// <summary>
        /// Second roll in CreateConjureItems, made only after ConjureSuccess passes, with the same
        /// lucky and unlucky modifiers; only when it succeeds is a missing recipe item made instead
        /// of a random one.
        /// </summary>
        [Tunable]
        [TunableComment("Chance that conjuring will complete a potion.  GPE default: 80")]
        static float kChanceOfCompletingPotion = 80.0f;

        /// <summary>
        /// Base of the first roll in ConjureSuccess; the lucky and unlucky values below are added
        /// to it and to the completion chance.
        /// </summary>
        [Tunable]
        [TunableComment("Chance that each item will conjure successfully.  GPE default: 80")]
        static float kChanceConjureItemBase = 80.0f;

        [Tunable]
        [TunableComment("Bonus chance to conjure successfully if lucky.  GPE default: 20")]
        static float kChanceConjureItemLucky = 20.0f;

        [Tunable]
        [TunableComment("Bonus chance to conjure successfully if unlucky.  GPE default: -30")]
        static float kChanceConjureItemUnlucky = -30.0f;

        /// <summary>
        /// Conjure.Run spreads this over six equal steps; -60 gives six changes of -10 to Energy,
        /// whether the conjure worked or not.
        /// </summary>
        [Tunable]
        [TunableComment("Energy delta to apply when conjuring.  GPE default: -80.0")]
        static float kConjureEnergyChange = -60.0f;
        #endregion

        /// <summary>
        /// Eight routing slots offered to RouteToSlotListAndCheckInUse by DrinkPotion, BrewPotion
        /// and Conjure, so the Sim can use any free one around the cauldron.
        /// </summary>
        static Slot[] RouteEnterSlots = new Slot[] {
			Slot.RoutingSlot_0, Slot.RoutingSlot_1, Slot.RoutingSlot_2, Slot.RoutingSlot_3,
			Slot.RoutingSlot_4, Slot.RoutingSlot_5, Slot.RoutingSlot_6, Slot.RoutingSlot_7 };
        /// <summary>
        /// Every string of this object goes through here, so all keys share the sLocalizationKey
        /// prefix.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }
        /// <summary>
        /// Teleport, Sparkle and Libre are the strong potions and key the first three recipes;
        /// Ravaged through Waiting key the nonsense recipes in NonsensePotionTypeList order. Water
        /// is never a recipe key and means no potion: BrewPotion resets to it before searching and
        /// DrinkPotion after the last serving.
        /// </summary>
        public enum PotionType : uint
        {
            Teleport = 0,
            Sparkle,
            Libre,
            Ravaged,
            Unquenchable,
            VainGlory,
            Compulsive,
            WarmFuzzy,
            Waiting,
            Water,
        }

        /// <summary>
        /// The random fallback pick in CreateConjureItems stays within 0 to 6, so Fish is chosen
        /// only through a fish already in the cauldron.
        /// </summary>
        public enum PotionIngredientTypes : int
        {
            Seed = 0,
            Ingredient = 1,
            SpecialIngredients = 2,
            Rock = 3,
            Insect = 4,
            Metal = 5,
            Gem = 6,
            Fish = 7,
        }

        /// <summary>
        /// Strong is set for the three strong recipes and Weak for nonsense ones; BrewPotion plays
        /// the power sting only for Strong. None is the value after any reset.
        /// </summary>
        public enum PotionStrength : uint
        {
            None = 0,
            Water,
            Weak,
            Strong,
        }
        /// <summary>
        /// Constants returned by the ISetObject ID and SetObjectID properties.
        /// </summary>
        private const uint kObjectIdentifier = 0x00000003;
        private const uint kSetIdentifier = 0x00000004;

        /// <summary>
        /// Potion the cauldron holds or is about to brew; it also selects the brew effect in
        /// StartBrewVFX and the branch taken in DrinkPotion.Run.
        /// </summary>
        PotionType mPotionToCreate = PotionType.Water;
        /// <summary>
        /// Set by FindValidPotion and put back to None whenever the light goes off.
        /// </summary>
        PotionStrength mPotionStrenthToCreate;
        /// <summary>
        /// True while a brewed potion can be drunk; gates DrinkPotion, BrewPotion, DisposePotion
        /// and Conjure, and keeps the fire alive in StopEnchantmentVFX.
        /// </summary>
        bool mIsPotionServed;
        /// <summary>
        /// Drinks taken from the current potion; reset to 0 on each successful brew and when the
        /// potion is cleared.
        /// </summary>
        int mPotionServings;
        /// <summary>
        /// Light state kept for export; only TurnLightsOnOff writes it.
        /// </summary>
        bool mLit;

        /// <summary>
        /// Effect of the Sparkle cleaning loop; DrinkPotion.SparkleDelegate creates, moves and
        /// disposes it.
        /// </summary>
        VisualEffect mSparkleEffect;
        VisualEffect mFireEffect;
        VisualEffect mEnchantedEffect;
        VisualEffect mBrewEffect;
        VisualEffect mConjureEffect;

        /// <summary>
        /// kInvalidHandle means no pending alarm; the start methods add an alarm only while the
        /// handle is invalid and the stop methods reset it, so at most one cooldown of each kind is
        /// pending.
        /// </summary>
        AlarmHandle mEnchantmentCooldown = AlarmHandle.kInvalidHandle;
        AlarmHandle mBrewCooldown = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Buff identifiers checked by the interactions: SpellEnchant requires the first, and
        /// DrinkPotion greys itself out for Sims holding either of the next two while a potion is
        /// served.
        /// </summary>
        const ulong kMakingMagicBuffID = 11132721365296055977UL;
        const ulong kCurioslyCompulsiveBuffID = 11132721365296055990UL;
        const ulong kPotentPotablesBuffID = 11132721365296055991UL;
        const ulong kCastingSkillID = 0x00000901;

        /// <summary>
        /// Distance band around the cauldron's floor position that SpellEnchant routes into.
        /// </summary>
        const float kRoutingMinrange = 1f;
        const float kRoutingMaxrange = 1.5f;
        /// <summary>
        /// The Ravaged callback drains 20 Hunger only while Hunger is above -60, so it stops
        /// lowering once Hunger is at or below -60; from -50 one more callback leaves -70.
        /// </summary>
        const float kStarvingRangeForAutonomy = -60;
        const float kHungerDecreaseForPotion = -20;

        /// <summary>
        /// Sounds played by BrewPotion on success: the first for every potion that is not Strong,
        /// the second only for Strong ones.
        /// </summary>
        private const string kNonsensePotionCreated = "sting_cauldron_nonsense";
        private const string kPowerPotionCreated = "sting_cauldron_success";

        /// <summary>
        /// Property keys that tag each field in ExportContent; ImportContent reads back under the
        /// same keys, so both methods must use the same constant for each field.
        /// </summary>
        const uint kExportLightOn = 0x0A50EBCE;
        const uint kExportPotionToCreate = 0x0A51EBCE;
        const uint kExportPotionStrengthToCreate = 0x0A52EBCE;
        const uint kExportPotionServed = 0x0A53EBCE;
        const uint kExportPotionServings = 0x0A54EBCE;

        public uint ID
        {
            get { return kObjectIdentifier; }
        }

        public uint SetObjectID
        {
            get { return kSetIdentifier; }
        }

        public MagicCauldronRegency()
        {
        }

        /// <summary>
        /// Adds the inventory before anything touches Inventory, registers the six cauldron
        /// interactions and builds the shared recipe table; InitPotionRecipes returns at once after
        /// the first cauldron, so the table is built once per session.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<InventoryComponent>(kMaxObjectsInCauldron);
            Inventory.IgnoreInventoryValidation = true;

            AddInteraction(MagicCauldron_OpenInventory.Singleton);
            AddInteraction(SpellEnchant.Singleton);
            AddInteraction(DrinkPotion.Singleton);
            AddInteraction(BrewPotion.Singleton);
            AddInteraction(DisposePotion.Singleton);
            AddInteraction(Conjure.Singleton);

            InitPotionRecipes();

            base.OnStartup();
        }

        /// <summary>
        /// Stops the effects and removes both cooldown alarms before the object goes away;
        /// StopBrewVFX and StopConjureVFX also switch the light off.
        /// </summary>
        public override void Dispose()
        {
            StopEnchantmentVFX();
            StopBrewVFX();
            StopConjureVFX();
            base.Dispose();
        }

        /// <summary>
        /// A charred cauldron loses its enchantment, brew and conjure effects, its light and any
        /// served potion.
        /// </summary>
        protected override void OnCharredChanged(bool charred)
        {
            base.OnCharredChanged(charred);

            if(charred)
            {
                StopEnchantmentVFX();
                StopBrewVFX();
                StopConjureVFX();
                mIsPotionServed = false;
            }
        }

        /// <summary>
        /// The text is localized each time the tooltip updates, always with the female flag false.
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return new LiveUpdateSimpleTextTooltip(
                () =>
                {
                    return MagicCauldronRegency.LocalizeString(false, "CauldronTooltip");
                });
        }

        /// <summary>
        /// The bonus lasts as long as mEnchantedEffect exists, so it ends with StopEnchantmentVFX,
        /// whether from the cooldown alarm or an interaction.
        /// </summary>
        public override float GetEnvironmentScore(Sim mSim)
        {
            if(mEnchantedEffect != null)
            {
                return kEnviromentScore;
            }
            return base.GetEnvironmentScore(mSim);
        }

        /// <summary>
        /// Switching off also discards any potion: strength goes to None and mIsPotionServed to
        /// false. So StopBrewVFX, StopConjureVFX and an import with a dark saved state all leave
        /// nothing to drink.
        /// </summary>
        void TurnLightsOnOff(bool onOff)
        {
            mLit = onOff;
            if(onOff)
            {
                StartFireVFX();
                World.LightSetDimmer(Proxy.ObjectId, 1f);
            }
            else
            {
                StopFireVFX();
                World.LightSetDimmer(Proxy.ObjectId, 0f);
                mPotionStrenthToCreate = PotionStrength.None;
                mIsPotionServed = false;
            }
        }

        /// <summary>
        /// Each Start method creates its effect only while the field is null, so repeated calls
        /// never stack effects; all of them are parented to the same light slot.
        /// </summary>
        void StartFireVFX()
        {
            if(mFireEffect == null)
            {
                mFireEffect = VisualEffect.Create("store_magicCauldron_fire");
                mFireEffect.ParentTo(this, Slot.FXLightBase00);
                mFireEffect.Start();
            }
        }

        /// <summary>
        /// Shows the enchanted effect, arms a persisted alarm that ends it after
        /// kEnchantmentCooldownTime hours, and lights the fire. Calling it while an alarm is
        /// pending keeps that alarm, so the timer is not restarted.
        /// </summary>
        void StartEnchantmentVFX()
        {
            if(mEnchantedEffect == null)
            {
                mEnchantedEffect = VisualEffect.Create("store_magicCauldron_enchanted");
                mEnchantedEffect.ParentTo(this, Slot.FXLightBase00);
                mEnchantedEffect.Start();
            }

            if(mEnchantmentCooldown == AlarmHandle.kInvalidHandle)
            {
                mEnchantmentCooldown = AddAlarm(kEnchantmentCooldownTime, TimeUnit.Hours, StopEnchantmentVFX,
                                                "Cooldown Enchantment", AlarmType.AlwaysPersisted);
            }

            TurnLightsOnOff(true);
        }

        /// <summary>
        /// Picks the effect from mPotionToCreate, so callers set the potion first: Teleport,
        /// Sparkle and Libre share the powerful effect, Water has its own and each nonsense potion
        /// uses the nonsense one. The alarm then calls StopBrewVFX after kBrewCooldownTime hours
        /// unless the potion was already finished or dumped, which cancels it.
        /// </summary>
        void StartBrewVFX()
        {
            if(mBrewEffect == null)
            {
                switch(mPotionToCreate)
                {
                    case PotionType.Teleport:
                    case PotionType.Sparkle:
                    case PotionType.Libre:
                        mBrewEffect = VisualEffect.Create("store_magicCauldron_powerful");
                        break;
                    case PotionType.Water:
                        mBrewEffect = VisualEffect.Create("store_magicCauldron_water");
                        break;
                    default:
                        mBrewEffect = VisualEffect.Create("store_magicCauldron_nonsense");
                        break;
                }
                mBrewEffect.ParentTo(this, Slot.FXLightBase00);
                mBrewEffect.Start();
            }

            if(mBrewCooldown == AlarmHandle.kInvalidHandle)
            {
                mBrewCooldown = AddAlarm(kBrewCooldownTime, TimeUnit.Hours, StopBrewVFX,
                                        "Cooldown Brew", AlarmType.AlwaysPersisted);
            }


        }

        void StartConjureVFX()
        {
            if(mConjureEffect == null)
            {
                mConjureEffect = VisualEffect.Create("store_magicCauldron_conjure");
                mConjureEffect.ParentTo(this, Slot.FXLightBase00);
                mConjureEffect.Start();

            }
        }

        void StopFireVFX()
        {
            if(mFireEffect != null)
            {
                mFireEffect.Stop();
                mFireEffect.Dispose();
                mFireEffect = null;
            }
        }

        /// <summary>
        /// Ends the brew effect and the served potion together: clears mIsPotionServed, switches
        /// off the light, which also resets strength, and cancels the pending brew cooldown so it
        /// cannot fire on a potion already cleared.
        /// </summary>
        void StopBrewVFX()
        {
            mIsPotionServed = false;
            if(mBrewEffect != null)
            {
                mBrewEffect.Stop();
                mBrewEffect.Dispose();
                mBrewEffect = null;
            }
            TurnLightsOnOff(false);

            if(mBrewCooldown != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mBrewCooldown);
                mBrewCooldown = AlarmHandle.kInvalidHandle;
            }
        }


        /// <summary>
        /// Also switches the light off, so every conjure ends with a dark cauldron.
        /// </summary>
        void StopConjureVFX()
        {
            if(mConjureEffect != null)
            {
                mConjureEffect.Stop();
                mConjureEffect.Dispose();
                mConjureEffect = null;
            }
            TurnLightsOnOff(false);
        }

        /// <summary>
        /// Removes the enchanted effect and its alarm. The fire stays only while a potion is
        /// served, because the fire also belongs to the brewed potion. Reached from the cooldown
        /// alarm, from interactions that use the cauldron, from charring and from Dispose.
        /// </summary>
        void StopEnchantmentVFX()
        {
            if(mEnchantedEffect != null)
            {
                mEnchantedEffect.Stop();
                mEnchantedEffect.Dispose();
                mEnchantedEffect = null;
            }

            if(!mIsPotionServed)
            {
                StopFireVFX();
            }

            if(mEnchantmentCooldown != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mEnchantmentCooldown);
                mEnchantmentCooldown = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Static and shared by every cauldron: maps each PotionType from Teleport to Waiting to
        /// its three recipe entries. Stays null until the first OnStartup.
        /// </summary>
        static Dictionary<PotionType, List<PotionRecipeObject>> sPotionRecipeObjects = null;
        static void InitPotionRecipes()
        {
            if(sPotionRecipeObjects != null)
            {
                return;
            }
            sPotionRecipeObjects = new Dictionary<PotionType , List<PotionRecipeObject>>();
            // On a length mismatch the table stays empty but non-null, so later calls do not retry
            // and no potion can be brewed.
            if(StrongPotionTypeList.Length != StrongPotionIDList.Length)
            {
                return;
            }
            // typeCount walks the PotionType values in order. itemCount counts entries in the
            // current group and closes it after the third: entries 0, 1 and 2 push itemCount to 4,
            // become Teleport, and itemCount restarts at 1.
            uint typeCount = 0;
            int itemCount = 1;
            List<PotionRecipeObject> tempList = new List<PotionRecipeObject>();
            for( int i = 0; i < StrongPotionTypeList.Length; i ++ )
            {
                // Rewrites the tunable entry in place; the null guard above keeps later calls from
                // prefixing it a second time.
                StrongPotionTypeList[i] = AddClassAndAssemblyToType(StrongPotionTypeList[i]);
                tempList.Add(new PotionRecipeObject(StrongPotionTypeList[i], StrongPotionIDList[i]));
                itemCount++;
                if(itemCount > 3)
                {
                    itemCount = 1;
                    sPotionRecipeObjects.Add((PotionType)typeCount, tempList);
                    tempList = new List<PotionRecipeObject>();
                    typeCount++;
                }
            }

            // typeCount continues from 3 after the strong groups, so the first nonsense entry
            // becomes Ravaged. The same entry is added three times, so any three objects of that
            // type meet the recipe.
            for( int i = 0; i < NonsensePotionTypeList.Length; i ++ )
            {
                NonsensePotionTypeList[i] = AddClassAndAssemblyToType(NonsensePotionTypeList[i]);
                tempList =  new List<PotionRecipeObject>();
                tempList.Add(new PotionRecipeObject(NonsensePotionTypeList[i], NonsensePotionIDList[i]));

                tempList.Add(new PotionRecipeObject(NonsensePotionTypeList[i], NonsensePotionIDList[i]));

                tempList.Add(new PotionRecipeObject(NonsensePotionTypeList[i], NonsensePotionIDList[i]));

                sPotionRecipeObjects.Add((PotionType)typeCount, tempList);
                typeCount++;
            }
        }

        /// <summary>
        /// Common means matched by type alone; only the three strong potions also require the
        /// instance name.
        /// </summary>
        static bool IsCommonPotion(PotionType potion)
        {
            if(potion == PotionType.Teleport || potion == PotionType.Sparkle || potion == PotionType.Libre)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns a short tunable name into a full type name plus assembly: "Fishing.Fish" becomes
        /// "Sims3.Gameplay.Objects.Fishing.Fish,Sims3GameplaySystems", and IsInCauldronInventory
        /// later drops the part after the comma. Any other name comes back unchanged, so it matches
        /// only an item whose full type name equals it.
        /// </summary>
        static string AddClassAndAssemblyToType(string objectType)
        {
            string temp = objectType;
            switch(temp)
            {
                case "Insect.Terrarium":
                case "Spawners.Gem":
                case "Spawners.Rock":
                case "Spawners.Metal":
                    return "Sims3.Gameplay.Objects." + objectType + ",Sims3GameplayObjects";
                case "FoodObjects.LifeFruit":
                case "Fishing.Fish":
                case "FoodObjects.Ingredient":
                    return "Sims3.Gameplay.Objects." + objectType + ",Sims3GameplaySystems";
                default:
                    return objectType;
            }
        }

        /// <summary>
        /// Counts how many items of a potion recipe are already in the cauldron, each item counted
        /// once. An item matches an entry when it is of the entry's own type (the type's full name,
        /// its assembly aside; a fish is no Ingredient here) and, unless the potion is common, of
        /// the entry's ID (the item's kind, its instance name). The entries not found are listed in neededItems by ID.
        /// </summary>
        int IsInCauldronInventory(List<PotionRecipeObject> recipe, bool isCommon, out List<string> neededItems)
        {
            int itemsOwned = 0;
            neededItems = new List<string>(3);
            // Called by BrewPotion to find a complete recipe and by Conjure to find partly met
            // ones; both callers rely on the count and on the needed list having one ID per
            // unmatched entry.
            List<GameObject> items = Inventory.FindAllOfType(typeof(GameObject));
            foreach(PotionRecipeObject entry in recipe)
            {
                string typeName = entry.GetPotionType.Split(',')[0];
                GameObject match = items.Find(item => item.GetType().FullName == typeName && (isCommon || item.ObjectInstanceName == entry.GetID));
                if(match == null)
                {
                    neededItems.Add(entry.GetID);
                }
                else
                {
                    // Removing the match keeps one item from satisfying two entries: a Ravaged
                    // recipe of three Ingredient entries against a cauldron of two ingredients and
                    // a fish returns 2 and lists one "Ingredient" as needed.
                    items.Remove(match);
                    itemsOwned++;
                }
            }
            return itemsOwned;
        }

        /// <summary>
        /// Alchemy version, used by Conjure: counts entries of a known alchemy recipe that
        /// FindAlchemyIngredient finds in the cauldron, skipping entries typed -1. A missing named
        /// ingredient is listed by its name. A missing "Any" ingredient is listed as a random name
        /// from its AlchemyIDList row, except for the Ingredient type, which adds nothing.
        /// </summary>
        int IsInCauldronInventory(AlchemyRecipe recipe, out List<string> neededItems)
        {
            int itemsOwned = 0;
            neededItems = new List<string>(3);
            foreach(var ingredient in recipe.IngredientInfo)
            {
                if((int)ingredient.mIngredientType != -1)
                {
                    IGameObject obj = Inventory.FindAlchemyIngredient(ingredient, true);
                    if(obj == null)
                    {
                        if(ingredient.mIngredientName == "Any")
                        {
                            if(ingredient.mIngredientType != AlchemyRecipe.AlchemyIngredientType.Ingredient)
                            {
                                string[] itemList = AlchemyIDList[(int)ingredient.mIngredientType];
                                neededItems.Add(itemList[RandomUtil.GetInt(itemList.Length - 1)]);
                            }

                        }
                        else
                        {
                            neededItems.Add(ingredient.mIngredientName);
                        }
                    }
                    else
                    {
                        itemsOwned++;
                    }
                }
            }
            return itemsOwned;
        }
        /// <summary>
        /// Both modifiers add when both buffs are present. With the defaults the chance is 80, 100
        /// when lucky, 50 when unlucky and 70 with both buffs.
        /// </summary>
        private bool ConjureSuccess(Sim actor)
        {
            float totalChance = kChanceConjureItemBase;
            if(actor.BuffManager.HasLuckyBuff())
            {
                totalChance += kChanceConjureItemLucky;
            }

            if(actor.BuffManager.HasUnluckyBuff())
            {
                totalChance += kChanceConjureItemUnlucky;
            }
            return RandomUtil.RandomChance(totalChance);
        }
        /// <summary>
        /// Adds at most one item and returns true only when an item was created and stored. A full
        /// cauldron or a failed ConjureSuccess roll returns false at once. A second roll decides
        /// whether a name from conjureList is used; otherwise, or when the name has no case or
        /// yields a FailureObject, a random item is made from the kinds already in the cauldron
        /// when there are any.
        /// </summary>
        public bool CreateConjureItems(List<string> conjureList, Sim actor)
        {
            if(kMaxObjectsInCauldron - Inventory.NumItemsStored > 0)
            {
                if(!ConjureSuccess(actor))
                {
                    return false;
                }
                float totalChance = kChanceOfCompletingPotion;
                if(actor.BuffManager.HasLuckyBuff())
                {
                    totalChance += kChanceConjureItemLucky;
                }

                if(actor.BuffManager.HasUnluckyBuff())
                {
                    totalChance += kChanceConjureItemUnlucky;
                }

                bool completedReceipe = RandomUtil.RandomChance(totalChance);
                IGameObject createdObject = null;
                // Conjure passes an empty list when no recipe is partly met, which skips straight
                // to the random item.
                if(conjureList.Count > 0)
                {
                    if(completedReceipe)
                    {
                        // A name without a case, such as the nonsense IDs "Fish" or "Gem", leaves
                        // createdObject null and falls through to the random branch.
                        string objectType = RandomUtil.GetRandomObjectFromList(conjureList);
                        switch(objectType)
                        {
                            case "ButterflyKite":
                                createdObject = Terrarium.Create(InsectType.ButterflyKite);
                                break;
                            case "BeetleRainbow":
                                createdObject = Terrarium.Create(InsectType.BeetleRainbow);
                                break;
                            case "ButterflyMonarch":
                                createdObject = Terrarium.Create(InsectType.ButterflyMonarch);
                                break;
                            case "BeetleCockroach":
                                createdObject = Terrarium.Create(InsectType.BeetleCockroach);
                                break;
                            case "BeetleRhino":
                                createdObject = Terrarium.Create(InsectType.BeetleRhino);
                                break;
                            case "Angelfish":
                            case "BlackGoldfish":
                            case "FairyDamsel":
                            case "Jellyfish":
                            case "LuminousSalamander":
                            case "Toad":
                            case "RainbowTrout":
                            case "RedHerring":
                            case "Vampirefish":
                            case "Wolfsbane":
                            case "BeesWax":
                            case "Red Valerian":
                            case "Mandrake":
                            case "Apple":
                            case "Honey":
                            case "Hot Dogs":
                            case "Lifefruit":
                            case "Mycenas":
                            case "Glow Orbs":
                            case "Red Toadstools":
                            case "Spotlight Mushrooms":
                                // Ingredient names are looked up in IngredientData.NameToDataMap,
                                // so each name in this group must be a key there.
                                createdObject = Ingredient.Create(IngredientData.NameToDataMap[objectType],
                                                                  Quality.Awesome, false, PlayerDisclosure.Hidden);
                                break;
                            case "Aqua":
                                // Each gem or metal name maps to the RockGemMetal value of the
                                // same name.
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Aqua, true);
                                break;
                            case "Bloodstone":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Bloodstone, true);
                                break;
                            case "Crazy":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Crazy, true);
                                break;
                            case "Diamond":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Diamond, true);
                                break;
                            case "Emerald":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Emerald, true);
                                break;
                            case "Gold":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Gold, true);
                                break;
                            case "Moonstone":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Moonstone, true);
                                break;
                            case "Pink":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Pink, true);
                                break;
                            case "Rainbow":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Rainbow, true);
                                break;
                            case "Ruby":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Ruby, true);
                                break;
                            case "Smoky":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Smoky, true);
                                break;
                            case "Sunstone":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Sunstone, true);
                                break;
                            case "Tanzanite":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Tanzanite, true);
                                break;
                            case "Yellow":
                                createdObject = RockGemMetalBase.Make(RockGemMetal.Yellow, true);
                                break;

                            default:
                                break;
                        }
                    }
                }
                // A failed factory result is destroyed and treated as no item, which gives the
                // random branch below its turn.
                if(createdObject is FailureObject)
                {
                    createdObject.Destroy();
                    createdObject = null;
                }

                if(createdObject == null)
                {
                    // Default kind from 0 to 6; it stands only when the cauldron is empty or holds
                    // none of the six kinds checked below.
                    PotionIngredientTypes ingredientType = (PotionIngredientTypes)RandomUtil.GetInt(0, 6);
                    if(Inventory.NumItemsStored > 0)
                    {

                        // Each kind present is listed once, however many items of it there are: a
                        // cauldron with three fish and one gem picks Fish or Gem with equal
                        // chance.
                        List<PotionIngredientTypes> ingredientList = new List<PotionIngredientTypes>(3);
                        if(Inventory.FindAllOfType(typeof(Terrarium)).Count > 0)
                        {
                            ingredientList.Add(PotionIngredientTypes.Insect);
                        }

                        if(Inventory.FindAllOfType(typeof(Fish)).Count > 0)
                        {
                            ingredientList.Add(PotionIngredientTypes.Fish);
                        }

                        if(Inventory.FindAllOfType(typeof(Gem)).Count > 0)
                        {
                            ingredientList.Add(PotionIngredientTypes.Gem);
                        }

                        if(Inventory.FindAllOfType(typeof(Ingredient)).Count > 0)
                        {
                            ingredientList.Add(PotionIngredientTypes.Ingredient);
                        }

                        if(Inventory.FindAllOfType(typeof(Rock)).Count > 0)
                        {
                            ingredientList.Add(PotionIngredientTypes.Rock);
                        }

                        if(Inventory.FindAllOfType(typeof(Metal)).Count > 0)
                        {
                            ingredientList.Add(PotionIngredientTypes.Metal);
                        }

                        if(ingredientList.Count > 0)
                        {
                            ingredientType = RandomUtil.GetRandomObjectFromList(ingredientList);

                        }
                    }

                    // Rock and Gem both produce a random gem; Fish makes nothing here and is
                    // handled after the switch.
                    switch(ingredientType)
                    {
                        case PotionIngredientTypes.Metal:
                            createdObject = RockGemMetalBase.Make(
                                                RockGemMetalBase.GetRandomMetal()
                                                , true);
                            break;
                        case PotionIngredientTypes.Rock:
                        case PotionIngredientTypes.Gem:
                            createdObject = RockGemMetalBase.Make(
                                                RockGemMetalBase.GetRandomGem()
                                                , true);
                            break;
                        case PotionIngredientTypes.Seed:
                            // Rarity runs from the first value up to Medium; a VeryLow pick gives
                            // a seed hidden from the player, any other rarity a visible one.
                            PlantRarity rarity = (PlantRarity)RandomUtil.GetInt(0, (int)(PlantRarity.Medium));
                            Quality quality = (Quality)RandomUtil.GetInt(4, 9);
                            PlayerDisclosure disclosure = (rarity == PlantRarity.VeryLow) ? PlayerDisclosure.Hidden : PlayerDisclosure.AlwaysVisible;

                            createdObject = PlantHelper.CreateRandomPlantable(rarity, quality, true, disclosure);
                            break;
                        case PotionIngredientTypes.Ingredient:
                            // Only ingredients that are not abstract, belong to the base game,
                            // have a model name and have no plant name are candidates.
                            List<IngredientData> ingredientList = new List<IngredientData>(IngredientData.IngredientDataList.Count);
                            foreach(IngredientData data in IngredientData.IngredientDataList)
                            {
                                if((!data.IsAbstract && (data.RequiredDataVersion == ProductVersion.BaseGame)) &&
                                   (string.IsNullOrEmpty(data.PlantName) && (!string.IsNullOrEmpty(data.ModelName))))
                                {
                                    ingredientList.Add(data);
                                }
                            }
                            createdObject = Ingredient.Create(RandomUtil.GetRandomObjectFromList(ingredientList));
                            break;
                        case PotionIngredientTypes.SpecialIngredients:
                            // Duplicates weight the pick: of the 18 entries, Flame Fruit appears
                            // four times and Lifefruit three, so they come up with chances 4/18
                            // and 3/18, against 1/18 for each other name.
                            string[] specialIngredientList =
						        { 
						        "Egg" ,
																	"Lettuce" ,
																	"Tomato" ,
																	"Onion" ,
																	"Bell Pepper" ,
																	"Garlic" ,
																	"Potato" ,
																	"Apple",
																	"Lime",
																	"Flame Fruit",
																	"Grapes",
																	"Watermelon",
																	"Flame Fruit",
																	"Lifefruit",
																	"Flame Fruit",
																	"Lifefruit",
																	"Flame Fruit",
																	"Lifefruit"
																 };

                            Quality specQuality = (Quality)RandomUtil.GetInt(1, ((int)Quality.Spectacular) - 1);
                            createdObject = Ingredient.Create(IngredientData.NameToDataMap[RandomUtil.GetRandomObjectFromList(specialIngredientList)],
                                                                specQuality, false, false, PlayerDisclosure.AlwaysVisible);
                            break;
                        case PotionIngredientTypes.Insect:
                            // Twenty insect types, each drawn with chance 1/20.
                            InsectType[] insectList =
                                                {
                                                    InsectType.ButterflySwallowtail ,
																				InsectType.ButterflyMonarch ,
																				InsectType.ButterflyCopper ,
																				InsectType.ButterflyMorpho ,
																				InsectType.ButterflySulphur ,
																				InsectType.ButterflyZebra ,
																				InsectType.ButterflySkipper ,
																				InsectType.BeetleJapanese ,
																				InsectType.BeetleStag ,
																				InsectType.ButterflyKite ,
																				InsectType.BeetleLady ,
																				InsectType.BeetleCockroach ,
																				InsectType.BeetleHercules ,
																				InsectType.BeetleLatin ,
																				InsectType.GrasshopperGreen ,
																				InsectType.BeetleRhino ,
																				InsectType.GrasshopperGiant ,
																				InsectType.Caterpillar ,
																				InsectType.MothLuna ,
																				InsectType.BeetleRainbow
                                                };
                            createdObject = Terrarium.Create(RandomUtil.GetRandomObjectFromList(insectList));
                            break;
                        case PotionIngredientTypes.Fish:
                            break;
                        default:
                            break;
                    }

                    // Every fish with ingredient data that can be bought from a store and a level
                    // of 0 or more gets weight 1, so the weighted pick is uniform over those fish.
                    if(ingredientType == PotionIngredientTypes.Fish)
                    {
                        List<FishType> fishList = new List<FishType>();
                        List<float> weightList = new List<float>(fishList.Count);
                        foreach(FishType type in Fish.sFishData.Keys)
                        {
                            FishData data = Fish.sFishData[type];
                            if((data.IngredientData != null) && (data.IngredientData.CanBuyFromStore &&
                                (data.Level >= 0))
                            )
                            {
                                fishList.Add(type);
                                weightList.Add(1f);
                            }
                        }

                        int index = RandomUtil.GetWeightedIndex(weightList.ToArray());
                        createdObject = Fish.CreateFishOfRandomWeight(fishList[index], actor.SimDescription);
                    }

                }

                // A FailureObject from the random branch is destroyed and the method ends with
                // false.
                if(createdObject is FailureObject)
                {
                    createdObject.Destroy();
                }
                else if(createdObject != null)
                {
                    Ingredient ingredient = createdObject as Ingredient;
                    if(ingredient != null)
                    {
                        ingredient.IsFresh = true;

                    }

                    // An item the inventory refuses is destroyed and the conjure counts as failed.
                    if(!Inventory.TryToAdd(createdObject))
                    {
                        createdObject.Destroy();
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the five state fields after the base data, each under its own key.
        /// </summary>
        public override bool ExportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool exports = base.ExportContent(resKeyTable, objIdTable, writer);
            writer.WriteBool(kExportLightOn, mLit);
            writer.WriteInt32(kExportPotionToCreate, (int)mPotionToCreate);
            writer.WriteInt32(kExportPotionStrengthToCreate, (int)mPotionStrenthToCreate);
            writer.WriteBool(kExportPotionServed, mIsPotionServed);
            writer.WriteInt32(kExportPotionServings, mPotionServings);
            return exports;
        }

        /// <summary>
        /// Missing keys read as dark, potion 0 (Teleport), strength None, not served and 0
        /// servings. TurnLightsOnOff runs after mIsPotionServed is read, so a cauldron saved dark
        /// comes back with no served potion; one saved lit and served restarts its brew effect
        /// through StartBrewVFX.
        /// </summary>
        public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool imports = base.ImportContent(resKeyTable, objIdTable, reader);

            bool lightOn;
            int storageInt;
            reader.ReadBool(kExportLightOn, out lightOn, false);
            reader.ReadInt32(kExportPotionToCreate, out storageInt, 0);
            mPotionToCreate = (PotionType)storageInt;
            reader.ReadInt32(kExportPotionStrengthToCreate, out storageInt, 0);
            mPotionStrenthToCreate = (PotionStrength)storageInt;
            reader.ReadBool(kExportPotionServed, out mIsPotionServed, false);
            reader.ReadInt32(kExportPotionServings, out mPotionServings, 0);


            TurnLightsOnOff(lightOn);
            if(mIsPotionServed)
            {
                StartBrewVFX();
            }

            return imports;
        }

        /// <summary>
        /// Handler for the finished-effect event. It unsubscribes itself once mSparkleEffect is
        /// null, or when the finished effect is mSparkleEffect, which it then stops and clears;
        /// events for other effects are ignored.
        /// </summary>
        void EffectCallback(object sender, EventArgs e)
        {
            if(mSparkleEffect == null)
            {
                VisualEffect.OnEffectFinishedEventHandler -= EffectCallback;
                return;
            }
            VisualEffect.EffectFinishedEventArgs ea = e as VisualEffect.EffectFinishedEventArgs;
            if(ea != null && ea.ObjectId == mSparkleEffect.ObjectId)
            {
                VisualEffect.OnEffectFinishedEventHandler -= EffectCallback;
                mSparkleEffect.Stop();
                mSparkleEffect = null;
            }
        }
        #region Interactions

        /// <summary>
        /// Tries to enchant the cauldron; offered only to Sims with the kMakingMagicBuffID buff and
        /// only while the cauldron is not already enchanted.
        /// </summary>
        private sealed class SpellEnchant : Interaction<Sim, MagicCauldronRegency>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, MagicCauldronRegency, SpellEnchant>
            {
                protected override bool Test(Sim a, MagicCauldronRegency target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if(!a.BuffManager.HasElement(kMakingMagicBuffID))
                    {
                        return false;
                    }

                    if(target.mEnchantedEffect != null)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, MagicCauldronRegency target, InteractionObjectPair iop)
                {
                    return MagicCauldronRegency.LocalizeString(actor.IsFemale, "Enchant");
                }
            }

            protected override bool Run()
            {
                Vector3 pt = Target.PositionOnFloor;

                Route r = Actor.CreateRoute();
                // Routes to a point 1 to 1.5 away from the cauldron's floor position, facing it,
                // inside the cauldron's room and as near as possible to where the Sim starts.
                r.PlanToPointRadialRange(pt, kRoutingMinrange, kRoutingMaxrange, RouteDistancePreference.PreferNearestToRouteOrigin
                                         , RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[1] { Target.RoomId });

                if(!Actor.DoRoute(r))
                {
                    return false;
                }

                StandardEntry();
                // The skill is added before casting so a Sim without it can still try.
                if(!Actor.SkillManager.HasElement(SkillNames.Spellcasting))
                {
                    Actor.SkillManager.AddElement(SkillNames.Spellcasting);
                }
                BeginCommodityUpdates();
                EnterStateMachine("spellbook_store", "EnterCastSpell", "x", "spellBook");
                bool success = true;

                // Only a success starts the enchanted effect, its cooldown and the light;
                // EndCommodityUpdates and the return value both follow the roll.
                if(RandomUtil.RandomChance(kSpellSuccessEnchant))
                {
                    AnimateSim("Enchant");
                    AnimateSim("SuccessCastSpell");
                    Actor.ShowTNSIfSelectable(MagicCauldronRegency.LocalizeString(Actor.IsFemale, "SpellCastEnchant", Actor)
                                              , StyledNotification.NotificationStyle.kGameMessageNegative);
                    Target.StartEnchantmentVFX();
                }
                else
                {
                    success = false;
                    AnimateSim("EpicFailCastSpell");
                }
                EndCommodityUpdates(success);
                AnimateSim("ExitCastSpell");
                StandardExit();
                return success;
            }
        }

        /// <summary>
        /// Drinks the served potion and applies its effect by mPotionToCreate; the strong effects,
        /// the buffs and the serving count are handled here.
        /// </summary>
        private sealed class DrinkPotion : Interaction<Sim, MagicCauldronRegency>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, MagicCauldronRegency, DrinkPotion>
            {
                protected override bool Test(Sim a, MagicCauldronRegency target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Sims already under either potion buff see the option greyed out while a
                    // potion is served; otherwise it is offered only with a potion served and the
                    // cauldron not in use.
                    if((a.BuffManager.HasElement(kPotentPotablesBuffID) || a.BuffManager.HasElement(kCurioslyCompulsiveBuffID)) &&
                        target.mIsPotionServed)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(
                                                       MagicCauldronRegency.LocalizeString(a.IsFemale, "DrinkDisabledTooltip", a));
                        return false;
                    }        
                    return target.mIsPotionServed && !target.InUse;
                }

                protected override string GetInteractionName(Sim actor, MagicCauldronRegency target, InteractionObjectPair iop)
                {
                    return MagicCauldronRegency.LocalizeString(actor.IsFemale, "DrinkPotion");
                }
            }

            /// <summary>
            /// True while the teleport loop accepts a destination; TeleportPotion's test reads it
            /// to offer the terrain click, and Cleanup resets it.
            /// </summary>
            public bool mbHasTeleportationStarted;
            SocialJigOnePerson mSitOnFloorJig;

            /// <summary>
            /// Set by EnableTeleportation; stays Invalid until the player picks a point.
            /// </summary>
            Vector3 mTeleportationDestination = Vector3.Invalid;
            Vector3 mSparkleOrigin = Vector3.Invalid;
            Vector3 mSparkleDestination = Vector3.Invalid;
            /// <summary>
            /// Skills already raised during this drink, so several books for one skill give one
            /// step only.
            /// </summary>
            List<SkillNames> mSkillsImprovedByBook = new List<SkillNames>();
            /// <summary>
            /// Objects still to clean in the Sparkle loop; built on the first loop tick and set to
            /// null when the loop finishes.
            /// </summary>
            List<IGameObject> mCleanableObjectsFound;

            protected override bool Run()
            {
                int unused;
                if(!Actor.RouteToSlotListAndCheckInUse(Target, RouteEnterSlots, out unused))
                {
                    return false;
                }

                // Rechecked after routing, since the potion can be drunk, dumped or timed out
                // while the Sim walks over.
                if(!Target.mIsPotionServed)
                {
                    return false;
                }

                StandardEntry();
                EnterStateMachine("magiccauldron_store", "EnterDrinkPotion", "x", "magicCauldron");
                // Drinking ends any enchantment; the fire stays because a potion is served.
                Target.StopEnchantmentVFX();

                AnimateSim("Drink");
                BeginCommodityUpdates();

                bool destroyObject = false;
                switch(Target.mPotionToCreate)
                {
                    case PotionType.Teleport:
                        AnimateSim("PowerReaction");
                        mbHasTeleportationStarted = true;
                        AnimateSim("Teleport");

                        // The terrain click interaction is added once; the Contains check stops
                        // duplicates on later drinks. The loop then runs until DoTeleport adds a
                        // Finished exit reason, once the player has picked a point through
                        // TeleportPotion.
                        InteractionObjectPair iop = new InteractionObjectPair(MagicCauldronRegency.TeleportPotion.Singleton, Terrain.Singleton);
                        if(!Terrain.Singleton.Interactions.Contains(iop))
                        {
                            Terrain.Singleton.AddInteraction(MagicCauldronRegency.TeleportPotion.Singleton);
                        }

                        DoLoop(ExitReason.Default, TeleportDelegate, mCurrentStateMachine);
                        // Cleared after the loop so TeleportPotion no longer passes its test for
                        // this Sim.
                        mbHasTeleportationStarted = false;

                        Actor.BuffManager.AddElement(kPotentPotablesBuffID, Origin.None);
                        destroyObject = ValidateRemainingServigs(kMaxDrinksPerTeleportPowerPotion);
                        break;
                    case PotionType.Sparkle:
                        AnimateSim("PowerReaction");
                        AnimateSim("Teleport");

                        // The drinker's Hygiene goes straight to 100; up to 20 hygiene actions
                        // found for the drinker are then handed out to the other Sims on the lot.
                        Actor.Motives.SetValue(CommodityKind.Hygiene, 100);

                        Autonomy a = Actor.Autonomy;
                        List<InteractionInstance> interactionList = a.FindActionsForCommodity(CommodityKind.Hygiene, 20, AutonomySearchType.IncludeObjectsAndLots);
                        List<Sim> listSims = new List<Sim>();
                        listSims.AddRange(Queries.GetObjects<Sim>(Actor.LotCurrent));
                        foreach(Sim simToClean in listSims)
                        {
                            if(simToClean != Actor)
                            {
                                bool foundHygieneCommodity = false;
                                int interactionListCount = interactionList.Count;
                                // Each action tried is removed whether the Sim's queue accepted it
                                // or not, so it is offered to one Sim at most, and the loop stops
                                // at the first accepted one. With 2 actions and 3 other Sims, the
                                // third Sim gets no action and falls back to mopping.
                                for(int i = 0; i < interactionListCount; i++)
                                {
                                    InteractionInstance ii = interactionList[i];
                                    // A new instance is made for simToClean because the found
                                    // instances were built for the drinker.
                                    ii = ii.InteractionDefinition.CreateInstance(ii.Target, simToClean, ii.GetPriority(), false, ii.CancellableByPlayer);
                                    foundHygieneCommodity = simToClean.InteractionQueue.AddNext(ii);
                                    interactionList.RemoveAt(i);
                                    i--;
                                    interactionListCount--;
                                    if(foundHygieneCommodity)
                                    {
                                        break;
                                    }
                                }
                                // A Sim with no accepted hygiene action is queued to mop puddles
                                // instead, at high autonomous priority.
                                if(!foundHygieneCommodity)
                                {
                                    InteractionInstance interaction = Sim.MopPuddles.Singleton.CreateInstance(simToClean, simToClean,
                                                                          new InteractionPriority(InteractionPriorityLevel.HighPriorityAutonomous),
                                                                          true, true);
                                    simToClean.InteractionQueue.Add(interaction);
                                }
                            }
                        }

                        DoLoop(ExitReason.Default, SparkleDelegate, mCurrentStateMachine);

                        Actor.BuffManager.AddElement(kPotentPotablesBuffID, Origin.None);
                        destroyObject = ValidateRemainingServigs(kMaxDrinksPerSparklePowerPotion);
                        break;
                    case PotionType.Libre:
                        AnimateSim("PowerReaction");
                        // Every book in the drinker's inventory is applied at once through
                        // ForceReadBook.
                        foreach(Book b in Actor.Inventory.FindAllOfType(typeof(Book)))
                        {
                            ForceReadBook(b);
                        }

                        // A Sim with school homework gets it marked 100 percent complete, and the
                        // finished-homework event is sent for it.
                        if(Actor.School != null && Actor.School.OwnersHomework != null)
                        {
                            Actor.School.OwnersHomework.PercentComplete = 100f;
                            EventTracker.SendEvent(EventTypeId.kFinishedHomework, Actor, Actor.School.OwnersHomework);
                        }
                        Actor.BuffManager.AddElement(kPotentPotablesBuffID, Origin.None);
                        destroyObject = ValidateRemainingServigs(kMaxDrinksPerLibrePowerPotion);
                        break;
                    // Water plays its reaction only; destroyObject stays false, so the cauldron is
                    // emptied after a single drink.
                    case PotionType.Water:
                        AnimateSim("WaterReaction");
                        break;
                    default:

                        // The buff is added first, then its instance is told which potion was
                        // drunk, so its repeating callback acts on that potion.
                        Actor.BuffManager.AddElement(kCurioslyCompulsiveBuffID, Origin.None);
                        CurioslyCompulsiveStore.BuffInstanceCurioslyCompulsive biCurioslyCompulsive = Actor.BuffManager.GetElement(kCurioslyCompulsiveBuffID) as CurioslyCompulsiveStore.BuffInstanceCurioslyCompulsive;
                        if(biCurioslyCompulsive != null)
                        {
                            biCurioslyCompulsive.SetPotionType(Target.mPotionToCreate);
                        }
                        AnimateSim("NonsenseReaction");
                        destroyObject = ValidateRemainingServigs(kMaxDrinksPerNonsensePotion);
                        break;
                }
                EndCommodityUpdates(true);
                // Every potion but Water shows a notification keyed by the potion's name.
                if(Target.mPotionToCreate != PotionType.Water)
                {
                    Actor.ShowTNSIfSelectable(MagicCauldronRegency.LocalizeString(Actor.IsFemale, "CallbackSpell" + Target.mPotionToCreate.ToString(), Actor)
                                              , StyledNotification.NotificationStyle.kGameMessageNegative);
                }
                AnimateSim("ExitDrinkPotion");
                // destroyObject is false once the serving limit is reached, and always for Water;
                // the cauldron is then emptied and the brew effect stopped. While it is true, the
                // potion stays for the next drinker.
                if(!destroyObject)
                {
                    Target.mPotionStrenthToCreate = PotionStrength.None;
                    Target.mPotionToCreate = PotionType.Water;
                    Target.mIsPotionServed = false;
                    Target.mPotionServings = 0;
                    Target.StopBrewVFX();
                }
                StandardExit();

                return true;
            }

            public override void Cleanup()
            {
                mbHasTeleportationStarted = false;
                base.Cleanup();
            }

            /// <summary>
            /// Counts this drink and returns true while servings remain: with a limit of 3, drinks
            /// one and two return true and the third returns false.
            /// </summary>
            private bool ValidateRemainingServigs(int maxServings)
            {
                Target.mPotionServings++;
                if(Target.mPotionServings >= maxServings)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Calls DoTeleport on each tick while the flag is set; DoTeleport only acts once a
            /// destination has been stored.
            /// </summary>
            void TeleportDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if(mbHasTeleportationStarted)
                {
                    DoTeleport();
                }
            }

            /// <summary>
            /// On the first tick this collects every cleanable object on the lot that is not a Sim
            /// and starts the effect at the drinker, drawn toward the first object. With nothing to
            /// clean, the loop finishes at once.
            /// </summary>
            void SparkleDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if(mCleanableObjectsFound == null)
                {
                    mCleanableObjectsFound = new List<IGameObject>();
                    mCleanableObjectsFound.AddRange(Queries.GetObjects<IGameObject>(Actor.LotCurrent));
                    // The index steps back after each removal so the next object is not skipped.
                    for(int i = 0; i < mCleanableObjectsFound.Count; i++)
                    {
                        if((mCleanableObjectsFound[i].Cleanable == null) || (mCleanableObjectsFound[i] is Sim))
                        {
                            mCleanableObjectsFound.RemoveAt(i);
                            i--;
                        }
                    }
                    Target.mSparkleEffect = VisualEffect.Create("store_magicCauldronClean_preset");
                    Target.mSparkleEffect.SetPosAndOrient(Actor.Position, Actor.ForwardVector, Actor.UpVector);
                    if(mCleanableObjectsFound.Count > 0)
                    {
                        Target.mSparkleEffect.SetAttractorLocation(mCleanableObjectsFound[0].Position, 1f);
                        Target.mSparkleEffect.Start();
                    }
                    else
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
                // Once the loop lifetime passes 2, each tick cleans the head of the list and moves
                // the effect on. With objects A, B and C, successive ticks clean A, then B, then
                // C, and the tick that cleans the last object ends the loop.
                if(loopData.mLifeTime > 2f)
                {
                    Target.mSparkleEffect.Stop();
                    Target.mSparkleEffect.Dispose();
                    Target.mSparkleEffect = VisualEffect.Create("store_magicCauldronClean_preset");
                    if(mCleanableObjectsFound[0].Cleanable != null)
                    {
                        mCleanableObjectsFound[0].Cleanable.ForceClean();
                    }

                    if((mCleanableObjectsFound[0] != null) && (mCleanableObjectsFound.Count > 1))
                    {

                        Target.mSparkleEffect.SetPosAndOrient(mCleanableObjectsFound[0].Position,
                                                              mCleanableObjectsFound[0].ForwardVector,
                                                              mCleanableObjectsFound[0].UpVector);
                        mCleanableObjectsFound.RemoveAt(0);
                        if(mCleanableObjectsFound.Count > 0)
                        {
                            Target.mSparkleEffect.SetAttractorLocation(mCleanableObjectsFound[0].Position, 1f);
                            Target.mSparkleEffect.Start();
                        }
                    }
                    else
                    {
                        mCleanableObjectsFound = null;
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
            }

            /// <summary>
            /// Accepts any point other than Invalid and Zero; the stored point lets the next loop
            /// tick perform the move.
            /// </summary>
            public bool EnableTeleportation(Vector3 destination)
            {
                if((destination != Vector3.Invalid) && (destination != Vector3.Zero))
                {
                    mbHasTeleportationStarted = true;
                    mTeleportationDestination = destination;
                    return true;
                }
                return false;
            }

            void DoTeleport()
            {
                if(mbHasTeleportationStarted)
                {
                    if(mTeleportationDestination != Vector3.Invalid)
                    {
                        mbHasTeleportationStarted = true;
                        Actor.FadeOut(true, false, kFadeInAndOutTimeForTeleportation);
                        Actor.SetPosition(mTeleportationDestination);
                        Actor.FadeIn(false, kFadeInAndOutTimeForTeleportation);
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
            }
            #region HelperMethods

            /// <summary>
            /// Applies a book's effect without reading time. Skill books give one unit of progress;
            /// a skill the Sim lacks is added only for books with MinSkill 0. Recipe books teach
            /// their recipe to a Sim with enough Cooking who does not know it yet. Fish books run
            /// their first-finish logic, and general and medical books get progress for their full
            /// length. Other kinds of book do nothing.
            /// </summary>
            void ForceReadBook(Book book)
            {
                BookData bData = book.Data;

                if(bData is BookSkillData)
                {
                    BookSkillData bSkillData = bData as BookSkillData;
                    SkillManager skillManager = Actor.SkillManager;
                    Skill skill = skillManager.GetSkill<Skill>(bSkillData.SkillGuid);
                    if(skill == null)
                    {
                        if(bSkillData.MinSkill > 0)
                        {
                            return;
                        }
                        skill = skillManager.AddElement(bSkillData.SkillGuid);
                    }
                    else
                    {
                        int curLevel = skillManager.GetSkillLevel(bSkillData.SkillGuid);
                        // Skips books the Sim has outgrown or is not ready for: at level 4, a book
                        // for levels 5 to 10 gives nothing, and so does a book whose MaxSkill is
                        // 4.
                        if(curLevel >= bSkillData.MaxSkill || bSkillData.MinSkill > curLevel)
                        {
                            return;
                        }
                        if(mSkillsImprovedByBook.Contains(skill.Guid))
                            return;
                    }

                    mSkillsImprovedByBook.Add(skill.Guid);
                    skill.ChangeSkillProgress(1.0f);
                }
                else if(bData is BookRecipeData)
                    // Read a recipe
                {
                    BookRecipeData bRecipeData = bData as BookRecipeData;
                    if(bRecipeData == null)
                    {
                        return;
                    }

                    if(!Recipe.NameToRecipeHash.ContainsKey(bRecipeData.Recipe))
                    {
                        return;
                    }
                    Recipe recipe = Recipe.NameToRecipeHash[bRecipeData.Recipe];

                    // Without the Cooking skill nothing is learned; the skill is not added here.
                    Cooking cookingSkill = Actor.SkillManager.GetSkill<Cooking>(SkillNames.Cooking);
                    if(cookingSkill != null)
                    {
                        if(cookingSkill.KnownRecipes.Contains(recipe.Key))
                        {
                            return;
                        }
                        else
                        {
                            if(cookingSkill.SkillLevel >= recipe.CookingSkillLevelRequired)
                            {
                                cookingSkill.AddRecipe(recipe);
                            }
                        }
                    }
                }
                else if(bData is BookFishData)
                {
                    book.FirstTimeFinished(Actor);
                }
                else if(bData is BookGeneralData || bData is MedicalJournalData)
                {
                    ReadBookData.UpdateBookProgress(Actor, book, bData.Length);
                }
            }
            #endregion

            public SocialJigOnePerson TeleportJig
            {
                get { return mSitOnFloorJig; }
            }
        }

        /// <summary>
        /// Immediate terrain interaction that hands the teleport destination to the running
        /// DrinkPotion.
        /// </summary>
        internal sealed class TeleportPotion : InteractionGameObjectHit<Sim, Terrain>, IImmediateInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            sealed class Definition : ImmediateInteractionDefinition<Sim, Terrain, TeleportPotion>
            {
                /// <summary>
                /// Passes only while the Sim's running interaction is a DrinkPotion in its teleport
                /// loop. The clicked point must also be reachable by a planned route and must fit a
                /// one-person jig, which is created out of world for the test and destroyed right
                /// after it.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult res = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if(res != InteractionTestResult.Pass)
                    {
                        return res;
                    }

                    Sim sim = parameters.Actor as Sim;
                    DrinkPotion interaction = sim.InteractionQueue.RunningInteraction as DrinkPotion;
                    if(interaction == null || (!interaction.mbHasTeleportationStarted))
                    {
                        return InteractionTestResult.Fail;
                    }
                    if( Terrain.CanSimTeleport(parameters.Hit, sim) != GreyedOutTooltipCallback.kAlwaysAccessible)
                    {
                        Vector3 position = parameters.Hit.mPoint;
                        Route route = sim.CreateRoute();
                        if( route.PlanToPoint(position).Succeeded())
                        {
                            SocialJigOnePerson jig = Sims3.Gameplay.GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson", ProductVersion.BaseGame) as SocialJigOnePerson;
                            bool placeable = World.TestObjectPlacement(jig.ObjectId, TestObjectPlacementBooleans.AllowPlacementOverOtherObjects, position);
                            jig.Destroy();
                            if(placeable)
                            {
                                return InteractionTestResult.Pass;
                            }
                        }
                    }
                    return InteractionTestResult.Fail;
                }

                /// <summary>
                /// Autonomy never picks it; it needs a player click on the terrain.
                /// </summary>
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !isAutonomous; //Not to be Autonomous CALL INTERACTION
                }

                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return MagicCauldronRegency.LocalizeString(actor.IsFemale, "TeleportPotion");
                }
            }

            /// <summary>
            /// Passes the clicked point to the running DrinkPotion, which the test has already
            /// required; the result is whether that point was accepted.
            /// </summary>
            protected override bool Run()
            {

                DrinkPotion di = (Actor.InteractionQueue.RunningInteraction as DrinkPotion);
                Vector3 hit = Hit.mPoint;
                return di.EnableTeleportation(hit);

            }
        }

        /// <summary>
        /// Opens the cauldron's inventory in the HUD.
        /// </summary>
        private sealed class MagicCauldron_OpenInventory : ImmediateInteraction<Sim, MagicCauldronRegency>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            sealed class Definition : InteractionDefinition<Sim, MagicCauldronRegency, MagicCauldron_OpenInventory>
            {
                /// <summary>
                /// Children and younger Sims cannot open it, and it is hidden while this cauldron's
                /// inventory is already the HUD's open secondary inventory.
                /// </summary>
                protected override bool Test(Sim a, MagicCauldronRegency target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if(a.SimDescription.ChildOrBelow)
                    {
                        return false;
                    }

                    HudModel HM = Sims3.UI.Responder.Instance.HudModel as HudModel;
                    if(HM.SecondaryInventory != null && HM.SecondaryInventory == target.InventoryComp.InventoryUIModel)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, MagicCauldronRegency target, InteractionObjectPair iop)
                {
                    return MagicCauldronRegency.LocalizeString(actor.IsFemale, "OpenInteractionName");
                }
            }

            protected override bool Run()
            {
                HudModel.OpenObjectInventoryForOwner(Target);
                return true;
            }
        }

        /// <summary>
        /// Brews whatever recipe the cauldron's items complete; with no complete recipe the items
        /// stay and no potion is made.
        /// </summary>
        private sealed class BrewPotion : Interaction<Sim, MagicCauldronRegency>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, MagicCauldronRegency, BrewPotion>
            {
                /// <summary>
                /// Needs at least one item, no served potion and a cauldron not in use.
                /// </summary>
                protected override bool Test(Sim a, MagicCauldronRegency target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if(target.Inventory.NumItemsStored < 1)
                        return false;

                    return !target.mIsPotionServed && !target.InUse;
                }

                protected override string GetInteractionName(Sim actor, MagicCauldronRegency target, InteractionObjectPair iop)
                {
                    return MagicCauldronRegency.LocalizeString(actor.IsFemale, "BrewPotion");
                }
            }

            /// <summary>
            /// Checks the recipes in table order and stops at the first one fully in the cauldron,
            /// setting its potion and strength. Partial matches only notify: two of three items for
            /// any recipe, one of three only for strong ones. Returns true in every case; callers
            /// read mPotionToCreate, which must be Water on entry for the early stop to work.
            /// </summary>
            bool FindValidPotion()
            {
                bool isCommon = true;
                foreach(KeyValuePair<PotionType , List<PotionRecipeObject>> kvp in sPotionRecipeObjects)
                {
                    isCommon = IsCommonPotion(kvp.Key);
                    List<string> inventoryMissingItems;
                    int itemsFound = Target.IsInCauldronInventory(kvp.Value, isCommon, out inventoryMissingItems);
                    switch(itemsFound)
                    {
                        // Three found means the recipe is complete: three fish complete
                        // Unquenchable at Weak strength, while the Kite butterfly, the Lifefruit
                        // and the Crazy gem complete Teleport at Strong.
                        case 3:
                            if(isCommon)
                            {
                                Target.mPotionStrenthToCreate = PotionStrength.Weak;
                            }
                            else
                            {
                                Target.mPotionStrenthToCreate = PotionStrength.Strong;
                            }
                            Target.mPotionToCreate = kvp.Key;
                            break;
                        case 2:
                            Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "Incomplete" + kvp.Key.ToString(), Actor)
                                                      , StyledNotification.NotificationStyle.kGameMessageNegative);
                            break;
                        case 1:
                            if(!isCommon)
                            {
                                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "Incomplete" + kvp.Key.ToString(), Actor)
                                                          , StyledNotification.NotificationStyle.kGameMessageNegative);
                            }
                            break;
                        default:
                            break;
                    }
                    if(Target.mPotionToCreate != PotionType.Water)
                    {
                        return true;
                    }
                }
                return true;
            }
            protected override bool Run()
            {
                int unused;
                if(!Actor.RouteToSlotListAndCheckInUse(Target, RouteEnterSlots, out unused))
                {
                    return false;
                }

                Actor.SkillManager.AddElement(SkillNames.Spellcasting);
                StandardEntry();
                BeginCommodityUpdates();
                Target.StopEnchantmentVFX();
                EnterStateMachine("magiccauldron_store", "EnterBrewPotion", "x", "magicCauldron");
                Target.TurnLightsOnOff(true);

                AnimateSim("Brew");
                // Loops the brew animation until BrewPotionDelegate finishes it after
                // kBrewPotionTime.
                DoLoop(ExitReason.Default, BrewPotionDelegate, mCurrentStateMachine);

                // Reset before the search, because FindValidPotion treats any other value as a
                // potion already found.
                Target.mPotionToCreate = PotionType.Water;
                FindValidPotion();
                // No complete recipe: bad reaction, no potion and the light goes off; the items
                // stay in the cauldron for another try.
                if(Target.mPotionToCreate == PotionType.Water)
                {
                    AnimateSim("BadReaction");
                    Target.mIsPotionServed = false;
                    Target.mPotionStrenthToCreate = PotionStrength.None;
                    Target.TurnLightsOnOff(false);
                }
                else
                {
                    // Success disposes the inventory, then starts the brew effect for the chosen
                    // potion, which also arms the brew cooldown; the serving count restarts at 0.
                    Target.Inventory.Dispose();
                    Target.StartBrewVFX();
                    AnimateSim("GoodReaction");
                    if(Target.mPotionStrenthToCreate == PotionStrength.Strong)
                    {
                        Audio.StartSound(kPowerPotionCreated);
                    }
                    else
                    {
                        Audio.StartSound(kNonsensePotionCreated);
                    }
                    Target.mIsPotionServed = true;
                    Target.mPotionServings = 0;
                }

                // Shown on failure too, then with the key ending in Water.
                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "PotionCreated" + Target.mPotionToCreate.ToString(), Actor)
                                          , StyledNotification.NotificationStyle.kGameMessagePositive);
                EndCommodityUpdates(true);
                AnimateSim("ExitBrewPotion");
                StandardExit();

                return true;
            }

            /// <summary>
            /// Ends the loop once the loop lifetime exceeds kBrewPotionTime, 10 by default.
            /// </summary>
            void BrewPotionDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if(loopData.mLifeTime > kBrewPotionTime)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
        }

        /// <summary>
        /// Empties a served potion at once, with no routing or animation.
        /// </summary>
        private sealed class DisposePotion : Interaction<Sim, MagicCauldronRegency>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, MagicCauldronRegency, DisposePotion>
            {
                protected override bool Test(Sim a, MagicCauldronRegency target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.mIsPotionServed;
                }

                protected override string GetInteractionName(Sim actor, MagicCauldronRegency target, InteractionObjectPair iop)
                {
                    return MagicCauldronRegency.LocalizeString(actor.IsFemale, "DisposePotion");
                }
            }

            protected override bool Run()
            {
                Target.mIsPotionServed = false;
                Target.mPotionStrenthToCreate = PotionStrength.None;
                Target.mPotionToCreate = PotionType.Water;
                Target.TurnLightsOnOff(false);
                Target.StopBrewVFX();
                return true;
            }
        }

        /// <summary>
        /// Queued by the WarmFuzzy callback on the Sim to be hugged; it holds that Sim in a loop
        /// until the hug arrives or kHugGiveupTimeMinutes passes.
        /// </summary>
        private sealed class CauldronWaitForHug : Interaction<Sim, Sim>
        {

            public static readonly InteractionDefinition Singleton = new Definition();
            sealed class Definition : InteractionDefinition<Sim, Sim, CauldronWaitForHug>
            {

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return MagicCauldronRegency.LocalizeString(actor.IsFemale, "WaitForHug");
                }
            }

            const float kHugGiveupTimeMinutes = 60.0f;

            protected override bool Run()
            {
                StandardEntry();
                BeginCommodityUpdates();
                // The loop callback runs at an interval of 1; the result of DoLoop is both the
                // commodity outcome and the return value.
                bool passed = DoLoop(ExitReason.Default, bg, null, 1f);
                EndCommodityUpdates(passed);
                StandardExit();
                return passed;
            }

            /// <summary>
            /// Finishes when the next queued interaction is a receiving social keyed "Friendly
            /// Hug"; after 60 minutes it exits with ExitReason.Default instead.
            /// </summary>
            void bg(StateMachineClient unused, InteractionInstance.LoopData ld)
            {
                SocialInteractionB obj = Actor.InteractionQueue.GetNextInteraction() as SocialInteractionB;
                if(obj != null)
                {
                    if(obj.ActionData.Key == "Friendly Hug")
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
                if(ld.mLifeTime > kHugGiveupTimeMinutes)
                {
                    Actor.AddExitReason(ExitReason.Default);
                }
            }
        }

        /// <summary>
        /// Plays the waiting reaction once; queued by the Waiting potion callback.
        /// </summary>
        private sealed class PotionWaitingReaction : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            sealed class Definition : InteractionDefinition<Sim, Sim, PotionWaitingReaction>
            {

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return MagicCauldronRegency.LocalizeString(actor.IsFemale, "PotionWaiting");
                }
            }

            protected override bool Run()
            {
                StandardEntry();
                EnterStateMachine("magiccauldron_store", "EnterWaitingPotion", "x", "magicCauldron");

                BeginCommodityUpdates();
                AnimateSim("WaitingReaction");
                EndCommodityUpdates(true);
                AnimateSim("ExitWaitingPotion");
                StandardExit();
                return true;
            }

        }

        /// <summary>
        /// Adds one item to the cauldron, costs energy and can make the Sim pass out.
        /// </summary>
        private sealed class Conjure : Interaction<Sim, MagicCauldronRegency>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, MagicCauldronRegency, Conjure>
            {
                /// <summary>
                /// Greyed out with a reason when the cauldron is full, holds a served potion, or is
                /// in use, checked in that order.
                /// </summary>
                protected override bool Test(Sim a, MagicCauldronRegency target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if(target.Inventory.NumItemsStored >= kMaxObjectsInCauldron)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(
                                                       MagicCauldronRegency.LocalizeString(a.IsFemale, "CauldronIsFull"));
                        return false;
                    }         

                    if(target.mIsPotionServed)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(
                                                       MagicCauldronRegency.LocalizeString(a.IsFemale, "PotionCurrentlyServed"));
                        return false;
                    }

                    if(target.InUse)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(
                                                       MagicCauldronRegency.LocalizeString(a.IsFemale, "CauldronInUse"));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, MagicCauldronRegency target, InteractionObjectPair iop)
                {
                    return MagicCauldronRegency.LocalizeString(actor.IsFemale, "Conjure");
                }
            }

            protected override bool Run()
            {
                int unused;
                if(!Actor.RouteToSlotListAndCheckInUse(Target, RouteEnterSlots, out unused))
                {
                    return false;
                }

                // AddElement's result is cast to SpellcraftSkill and null-checked before the
                // alchemy recipes are read.
                SpellcraftSkill spellcraftSkill = Actor.SkillManager.AddElement(SkillNames.Spellcasting) as SpellcraftSkill;
                StandardEntry();
                BeginCommodityUpdates();
                Target.StopEnchantmentVFX();
                EnterStateMachine("magiccauldron_store", "EnterConjure", "x", "magicCauldron");
                Target.TurnLightsOnOff(true);
                // The conjure effect starts on the animation's script event 101, not when the
                // animation begins.
                AddSynchronousOneShotScriptEventHandler(101, OnConjure);

                AnimateSim("conjure");

                List<List<string>> possibleIngredients = new List<List<string>>();
                List<string> missingIngredientList;

                // Collects the missing lists of recipes partly in the cauldron, with at least one
                // item present and one missing. A lone gem named Crazy yields ["ButterflyKite",
                // "Lifefruit"] from Teleport and ["Gem", "Gem"] from WarmFuzzy, and one list is
                // picked at random below.
                foreach(KeyValuePair<PotionType, List<PotionRecipeObject>> kvp in sPotionRecipeObjects)
                {
                    int itemsFoundInInventory = Target.IsInCauldronInventory(kvp.Value, IsCommonPotion(kvp.Key), out missingIngredientList);
                    if(itemsFoundInInventory > 0 && missingIngredientList.Count > 0)
                    {
                        possibleIngredients.Add(missingIngredientList);
                    }
                }

                // Known alchemy recipes join only when EP6 is installed and the skill is a
                // SpellcraftSkill.
                if(GameUtils.IsInstalled(ProductVersion.EP6) && spellcraftSkill != null)
                {
                    foreach(AlchemyRecipe recipe in spellcraftSkill.KnownAlchemyRecipes)
                    {
                        int itemsFoundInInventory = Target.IsInCauldronInventory(recipe, out missingIngredientList);
                        if(itemsFoundInInventory > 0 && missingIngredientList.Count > 0)
                        {
                            possibleIngredients.Add(missingIngredientList);
                        }
                    }
                }

                // With no partly met recipe, one empty list is added so the random pick has a
                // list; that sends CreateConjureItems straight to its random item.
                if(possibleIngredients.Count == 0)
                    possibleIngredients.Add(new List<string>());

                bool passed = Target.CreateConjureItems(RandomUtil.GetRandomObjectFromList(possibleIngredients), Actor);

                for(int i = 0; i < 6; i++)
                {
                    Actor.Motives.ChangeValue(CommodityKind.Energy, kConjureEnergyChange / 6f);
                }

                // A Sim left sleepy is set exhausted and made to pass out next, ignoring the
                // exhausted buff.
                if(Actor.Motives.IsSleepy())
                {
                    Actor.Motives.SetExhausted();
                    BuffExhausted.PassOut passOut = BuffExhausted.PassOut.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false) as BuffExhausted.PassOut;
                    passOut.IgnoreExhaustedBuff = true;
                    Actor.InteractionQueue.AddNext(passOut);
                }

                if(passed)
                {
                    AnimateSim("conjureGoodReaction");
                }
                else
                {
                    AnimateSim("conjureBadReaction");
                }

                EndCommodityUpdates(true);
                AnimateSim("ExitConjure");
                StandardExit();
                return true;
            }

            void OnConjure(StateMachineClient smc, IEvent evt)
            {
                Target.StartConjureVFX();
            }

            /// <summary>
            /// Stopping the conjure effect also switches the light off and clears any potion state.
            /// </summary>
            public override void Cleanup()
            {
                Target.StopConjureVFX();
                base.Cleanup();
            }
        }
        #endregion

        #region Buffs
        public class PotentPotablesStore : Buff
        {
            public bool mHasTeleportStarted;
            public PotentPotablesStore(Buff.BuffData info)
                : base(info)
            {
            }
        }

        /// <summary>
        /// Buff whose instances run the nonsense potion behaviour: adding it records the Sim and
        /// starts a repeating alarm, and removing it stops the alarm.
        /// </summary>
        public class CurioslyCompulsiveStore : Buff
        {
            public CurioslyCompulsiveStore(Buff.BuffData info)
                : base(info)
            {
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                BuffInstanceCurioslyCompulsive biCurioslyCompulsive = bi as BuffInstanceCurioslyCompulsive;
                biCurioslyCompulsive.mAffectedSim = bm.Actor;
                biCurioslyCompulsive.StartRepeatingAlarm(true);
            }

            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                BuffInstanceCurioslyCompulsive biCurioslyCompulsive = bi as BuffInstanceCurioslyCompulsive;
                biCurioslyCompulsive.StartRepeatingAlarm(false);
            }

            /// <summary>
            /// Creates the custom instance, so DrinkPotion's cast to BuffInstanceCurioslyCompulsive
            /// succeeds and SetPotionType can be called.
            /// </summary>
            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceCurioslyCompulsive(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
            }

            public class BuffInstanceCurioslyCompulsive : BuffInstance
            {
                /// <summary>
                /// Up to 7 autonomy actions are searched per callback, and a notification shows on
                /// 30 percent of callbacks.
                /// </summary>
                const int kMaxSearchOptions = 7;
                const float kCallbackRandomness = 30.0f;
                public Sim mAffectedSim;
                private AlarmHandle mPotionRepeatingAlarm = AlarmHandle.kInvalidHandle;
                /// <summary>
                /// Water until SetPotionType is called; with Water no branch of PotionCallback
                /// acts, though the notification roll still runs.
                /// </summary>
                PotionType mSelectedPotion = PotionType.Water;

                public BuffInstanceCurioslyCompulsive()
                    : base()
                { }

                public BuffInstanceCurioslyCompulsive(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                    : base(buff, buffGuid, effectValue, timeoutCount)
                {
                }

                public override BuffInstance Clone()
                {
                    return new BuffInstanceCurioslyCompulsive(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                }

                public void SetPotionType(PotionType p)
                {
                    mSelectedPotion = p;
                }

                /// <summary>
                /// Runs each time the repeating alarm fires and does nothing while the Sim sleeps
                /// or is at work. Each potion pushes its own behaviour; Unquenchable and Compulsive
                /// only collect actions, and one of them is queued next at the end.
                /// </summary>
                void PotionCallback()
                {
                    if(mAffectedSim.IsSleeping || mAffectedSim.IsAtWork)
                    {
                        return;
                    }
                    List<InteractionInstance> actionList = null;
                    bool isSilent = false;
                    SimDescription simDescription = mAffectedSim.SimDescription;
                    Autonomy autonomy = mAffectedSim.Autonomy;

                    switch(mSelectedPotion)
                    {
                        case PotionType.Ravaged:
                            if(mAffectedSim.Motives.GetValue(CommodityKind.Hunger) > kStarvingRangeForAutonomy)
                            {
                                mAffectedSim.Motives.ChangeValue(CommodityKind.Hunger, kHungerDecreaseForPotion);
                            }
                            mAffectedSim.PlayReaction(ReactionTypes.Nauseated, ReactionSpeed.Immediate);
                            break;
                        case PotionType.Unquenchable:
                            // Actions for the Lucky commodity are searched and the Sim is set
                            // exhausted; with no action found it passes out next. A found action
                            // is recreated silent below.
                            isSilent = true;
                            actionList = autonomy.FindActionsForCommodity(CommodityKind.Lucky, kMaxSearchOptions, AutonomySearchType.IncludeObjectsAndLots);
                            mAffectedSim.Motives.SetExhausted();

                            if(actionList.Count == 0)
                            {
                                BuffExhausted.PassOut passOut = BuffExhausted.PassOut.Singleton.CreateInstance(mAffectedSim, mAffectedSim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as BuffExhausted.PassOut;
                                passOut.IgnoreExhaustedBuff = true;
                                mAffectedSim.InteractionQueue.AddNext(passOut);
                            }
                            break;
                        case PotionType.VainGlory:
                            // Picks a random mirror or dresser on the lot and the last of its
                            // interactions whose text contains "CheckSelfOutInMirror" or "Change".
                            // A dresser interaction gets a random other outfit as its selected
                            // object; when no dresser interaction was queued, a forced outfit
                            // switch is pushed instead.
                            List<IGameObject> allObjectToBehold = new List<IGameObject>();
                            allObjectToBehold.AddRange(Queries.GetObjects<Mirror>(mAffectedSim.LotCurrent));
                            allObjectToBehold.AddRange(Queries.GetObjects<Dresser>(mAffectedSim.LotCurrent));
                            bool hasSwitchOutfitInteraction = false;

                            if(allObjectToBehold.Count != 0)
                            {
                                IGameObject randomObject = RandomUtil.GetRandomObjectFromList(allObjectToBehold);
                                List<InteractionObjectPair> interList = randomObject.GetAllInteractionsForActor(mAffectedSim);
                                InteractionObjectPair ioPair = null;
                                foreach(InteractionObjectPair iop in interList)
                            {
                                    if(iop.ToString().Contains("CheckSelfOutInMirror") || iop.ToString().Contains("Change"))
                                {
                                    ioPair = iop;
                                }
                                }
                                if(ioPair != null)
                                {
                                InteractionInstance interactionInstance = ioPair.InteractionDefinition.CreateInstance(randomObject, mAffectedSim, mAffectedSim.InheritedPriority(), false, true);

                                if(randomObject is Dresser)
                                {
                                    hasSwitchOutfitInteraction = true;
                                    List<object> selectedObjectList = new List<object>();
                                    selectedObjectList.Add(mAffectedSim.ChooseValidKeyForRandomOutfitCategoryOtherThanCurrent());
                                    interactionInstance.SelectedObjects = selectedObjectList;
                                }

                                // Queued next, at AutoWash priority.
                                interactionInstance.SetPriority(InteractionPriorityLevel.AutoWash);
                                mAffectedSim.InteractionQueue.AddNext(interactionInstance); //examine myself in mirror
                                }
                            }

                            mAffectedSim.PlayReaction(ReactionTypes.TalkingSmugMean, ReactionSpeed.Immediate);
                            if(!hasSwitchOutfitInteraction)
                            {
                                mAffectedSim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.Forced, GetClothingStyle());
                            }
                            break;

                        case PotionType.Compulsive:
                            actionList = autonomy.FindActionsForCommodity(CommodityKind.Hygiene, kMaxSearchOptions, AutonomySearchType.IncludeObjectsAndLots);
                            mAffectedSim.PlayReaction(ReactionTypes.GuiltyBugsWereEatenDontTellMom, ReactionSpeed.Immediate);
                            break;
                        case PotionType.WarmFuzzy:
                            List<IGameObject> allSims = new List<IGameObject>();
                            allSims.AddRange(Queries.GetObjects<Sim>(mAffectedSim.LotCurrent));
                            // Runs only when the lot does not hold exactly one Sim: the affected
                            // Sim queues a Friendly Hug toward a random Sim on the lot, and that
                            // Sim is queued to wait for the hug.
                            if(allSims.Count != 1)
                            {
                                Sim randSim = RandomUtil.GetRandomObjectFromList(allSims) as Sim;

                                SocialInteractionA.Definition si = new SocialInteractionA.Definition("Friendly Hug", new string[0], null, false);

                                mAffectedSim.InteractionQueue.Add(si.CreateInstance(randSim, mAffectedSim,
                                                                                    mAffectedSim.InheritedPriority(), false, false));
                                randSim.InteractionQueue.Add(CauldronWaitForHug.Singleton.CreateInstance(mAffectedSim, randSim,
                                                                                    randSim.InheritedPriority(), false, false));
                            }
                            break;
                        case PotionType.Waiting:
                            mAffectedSim.PlayReaction(ReactionTypes.RoadRage, ReactionSpeed.Immediate);

                            // Created at High priority, lowered, then put next in the queue.
                            PotionWaitingReaction pwr = PotionWaitingReaction.Singleton.CreateInstance(mAffectedSim, mAffectedSim,
                                                            new InteractionPriority(InteractionPriorityLevel.High), false, true) as PotionWaitingReaction;

                            pwr.LowerPriority();
                            mAffectedSim.InteractionQueue.AddNext(pwr);
                            break;

                        default:
                            break;
                    }

                    // For the action-based potions, one found action is recreated for this Sim
                    // with its priority and cancel flag, silent when isSilent is set, and queued
                    // next.
                    if(actionList != null && actionList.Count > 0)
                    {
                        InteractionInstance interactionInstance = RandomUtil.GetRandomObjectFromList(actionList);
                        interactionInstance = interactionInstance.InteractionDefinition.CreateInstance(interactionInstance.Target, mAffectedSim,
                                        interactionInstance.GetPriority(), isSilent, interactionInstance.CancellableByPlayer);
                        mAffectedSim.InteractionQueue.AddNext(interactionInstance);
                    }

                    if(RandomUtil.RandomChance(kCallbackRandomness))
                    {
                        mAffectedSim.ShowTNSIfSelectable(MagicCauldronRegency.LocalizeString(mAffectedSim.IsFemale, "CallbackSpell" + mSelectedPotion.ToString(), mAffectedSim)
                                                         , StyledNotification.NotificationStyle.kGameMessageNegative);
                    }

                }





                OutfitCategories GetClothingStyle()
                {
                    return mAffectedSim.ChooseRandomOutfitCategoryOtherThanCurrent( OutfitCategories.Everyday);
                }



                /// <summary>
                /// Starting adds an alarm only when none is held; it first fires at 0 minutes, then
                /// every kNonsensePotionRepeatTime minutes, and is saved with the Sim. Stopping
                /// removes it and resets the handle, so a second stop does nothing.
                /// </summary>
                internal void StartRepeatingAlarm(bool startAlarm)
                {
                    if(startAlarm)
                    {
                        if(mPotionRepeatingAlarm == AlarmHandle.kInvalidHandle)
                        {
                            mPotionRepeatingAlarm = mAffectedSim.AddAlarmRepeating(0, TimeUnit.Minutes, PotionCallback, kNonsensePotionRepeatTime, TimeUnit.Minutes,
                                                   "Enchantment Alarm", AlarmType.SavedToSim);
                        }
                        return;
                    }
                    else
                    {
                        if(mPotionRepeatingAlarm != AlarmHandle.kInvalidHandle)
                        {
                            mAffectedSim.RemoveAlarm(mPotionRepeatingAlarm);
                            mPotionRepeatingAlarm = AlarmHandle.kInvalidHandle;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// One recipe entry built by InitPotionRecipes: a "Type,Assembly" string and an ID matched
        /// against instance names for strong recipes. Marked not persistable.
        /// </summary>
        [Persistable(false)]
        public class PotionRecipeObject
        {
            private string PotionType;
            private string PotionID;

            public PotionRecipeObject()
            {
            }

            public PotionRecipeObject(string objType, string objID)
            {
                PotionType = objType;
                PotionID = objID;
            }

            public string GetPotionType
            {
                get { return PotionType; }
            }

            public string GetID
            {
                get { return PotionID; }
            }
        }

    }
}
