/*
 * Runs a greenhouse object that looks after the plants sharing its room within a set radius, using
 * timed alarms and Sim interactions. Alarms created at creation give extra growth evaluation once
 * a day and run the sprinklers twice a day; a reaction broadcaster makes nearby Sims react to the
 * object. Interactions water plants, improve them with a megaphone prop, reveal unknown seeds in
 * the Sim's inventory, open the station's small inventory, and turn a full inventory of fertilizer
 * items into one averaged fertilizer dose. Watering, megaphone and composting act through every
 * station in the same room within the multi-greenhouse radius, and each of those stations then
 * works on its own nearby plants. A seed spawner object is created and destroyed as the station is
 * placed or picked up with the hand tool.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Queries = Sims3.Gameplay.Queries;
using Sims3.UI.CAS;
using static Sims3.UI.StyledNotification;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public class GardenStation : GameObject
    {
        /// <summary>
        /// Alarm handles start invalid and are filled in OnCreation; they are kept in fields so the
        /// alarms stay tied to this station.
        /// </summary>
        AlarmHandle mDailyEvaluatePlantGrowthAlarm = AlarmHandle.kInvalidHandle;
        AlarmHandle mMorningSprinklersAlarm = AlarmHandle.kInvalidHandle;
        AlarmHandle mAfternoonSprinklersAlarm = AlarmHandle.kInvalidHandle;
        AlarmHandle mSeedSpawnerAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// One live effect per kind at most: each Start method stops and disposes the current
        /// effect before making a new one, and Cleanup stops all three.
        /// </summary>
        VisualEffect mSprinklersEffect;
        VisualEffect mLightingEffect;
        VisualEffect mFertilizerEffect;
        /// <summary>
        /// Created once in OnCreation; ReactToGreenhouse is the callback it runs for each Sim that
        /// reacts.
        /// </summary>
        ReactionBroadcaster mSeeThisBroadcast;
        /// <summary>
        /// Set by CreateSeedSpawner; the hand tool handlers destroy it through DestroySeedSpawner.
        /// </summary>
        ObjectSpawner mSeedSpawner;

        #region Strings

        /// <summary>
        /// Builds the string table prefix. Substring(6) drops the first six characters, so
        /// "Sims3.Store.Objects" becomes "Store.Objects", then "Store/Objects", and the full key is
        /// "Store/Objects/GardenStation".
        /// </summary>
        readonly static string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/" + "GardenStation";

        /// <summary>
        /// Every interaction label and tooltip goes through here, so each string name is looked up
        /// as the prefix, a colon and the name, for example
        /// "Store/Objects/GardenStation:NoNearbyPlants".
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        #endregion
        #region Tunables

        [TunableComment("Maximum radius that the garden station will affect plants.  Plants must also be in the same room.")]
        [Tunable]
        static float kEffectRadius = 5f;

        [Tunable]
        [TunableComment("Max number of compostable ingredients that can be placed in object's inventory")]
        static int kMaxObjectsInInventory = 3;

        /// <summary>
        /// Handed to the seed spawner through SeedSpawnerGreenhouse.TuningSeedSpawner, so the
        /// spawner made by this station reads this tuning.
        /// </summary>
        [Tunable]
        static SeedSpawnerRarity.SeedSpawnerTuning kTuningSeedSpawner = new SeedSpawnerRarity.SeedSpawnerTuning();

        /// <summary>
        /// Distance check in GetNearbyGreenhouses is a strict less-than, so a station exactly 15
        /// units away is left out.
        /// </summary>
        [Tunable]
        [TunableComment("Maximum radius that multi-greenhouse effects will search for radius.")]
        static float kMultiGreenhouseRadius = 15f;

        [Tunable]
        // Tunings for the Identify interaction
        [TunableComment("Odds of correctly identifing seeds for gardening skill level 0-10")]
        static float[] kIdentifySeedsChance = new float[] { 10f, 20f, 25f, 30f, 35f, 40f, 65f, 70f, 85f, 95f, 100f};

        /// <summary>
        /// Indexed by career level and clamped to the array bounds in IsIdentifySuccessful, the
        /// same way the skill table is indexed by skill level.
        /// </summary>
        [TunableComment("Odds improvement for self employed gardeners")]
        [Tunable]
        static float[] kIdentifySeedsSelfEmployedBonus = new float[] { 10f, 10f, 15f, 20f, 25f, 30f, 35f, 40f, 45f, 50f, 55f};

        /// <summary>
        /// Added to the chance, so the negative value lowers it; the total can fall below zero, and
        /// RandomChance then gets a negative value.
        /// </summary>
        [TunableComment("Odds penalty for hating the outdoors")]
        [Tunable]
        static float kIdentifySeedsHateOutdoorPenalty = -15f;

        /// <summary>
        /// Percent chance rolled on its own for each plant in DoMegaphone, so with four plants
        /// about one plant improves on average.
        /// </summary>
        [TunableComment("Chance that a particular plant will improve when megaphone plays.")]
        [Tunable]
        static float kTalkToPlantsImproveQualityChance = 25f;

        /// <summary>
        /// Read once, when OnCreation builds mSeeThisBroadcast.
        /// </summary>
        [Tunable]
        [TunableComment("Broadcaster for seeing the greenhouse.")]
        static ReactionBroadcasterParams kSeeGreenhouseBroadcastParams = new ReactionBroadcasterParams();
        #endregion

        #region Override Methods

        /// <summary>
        /// Sets up the three recurring alarms, the seed spawner and the reaction broadcaster. Hours
        /// are in-game hours of the day: 13.5 is half past one in the afternoon, 7 and 19 are seven
        /// in the morning and seven in the evening.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();

            // Daily event to evaluate plant growth. OnCreation does not run again on load, so
            // these alarms are saved with the station.
            mDailyEvaluatePlantGrowthAlarm = AddAlarmDay(13.5f, DaysOfTheWeek.All, DoBonusGrowth, 
                "Growth: " + ToString(), AlarmType.AlwaysPersisted);

            mMorningSprinklersAlarm = AddAlarmDay(7f, DaysOfTheWeek.All, DoSprinklers, 
                "Morning sprinklers: " + ToString(), AlarmType.AlwaysPersisted);

            mAfternoonSprinklersAlarm = AddAlarmDay(19f, DaysOfTheWeek.All, DoSprinklers, 
                "Afternoon sprinklers: " + ToString(), AlarmType.AlwaysPersisted);

            // Spawner is created here for the first placement; later placements recreate it in
            // OnHandToolPlacement.
            CreateSeedSpawner();

            // Each Sim this broadcaster reaches is passed to ReactToGreenhouse.
            mSeeThisBroadcast = new ReactionBroadcaster(this, kSeeGreenhouseBroadcastParams,
                ReactToGreenhouse);

        }    
            
        /// <summary>
        /// Adds the inventory component and the five interactions; every interaction uses Inventory
        /// or the station's helpers, so the component must exist before any of them runs.
        /// </summary>
        public override void OnStartup()
        {
            // Inventory capacity is kMaxObjectsInInventory; the same number is the fullness
            // threshold in UseComposter, the divisor in GetFertilizerInfo and the required count
            // in IsAllPvZSun.
            AddComponent<InventoryComponent>(new object[] { kMaxObjectsInInventory } );
            // Validation is switched off, so contents are checked later by
            // IsInventoryValidFertilizer and the UseComposter tests, not when items are added.
            Inventory.IgnoreInventoryValidation = true;
            AddInteraction(WaterPlants.Singleton);
            AddInteraction(TalkToPlants.Singleton);
            AddInteraction(IdentifySeeds.Singleton);
            AddInteraction(OpenCompomposter.Singleton);
            AddInteraction(UseComposter.Singleton);
        }

        public override void Dispose()
        {
            Cleanup();
            base.Dispose();
        }

        /// <summary>
        /// Empties the inventory before the station goes away, then stops all three effects.
        /// Dispose calls it before base.Dispose so the inventory is still there.
        /// </summary>
        public void Cleanup()
        {
            if (Inventory != null)
            {
                // Items are kept only in build/buy mode when the selected Sim's home lot is the
                // station's lot; they move to that household's shared family inventory.
                if (LotManager.sIsBuildBuyModeOn && PlumbBob.SelectedActor != null && GetOwnerLot() == PlumbBob.SelectedActor.LotHome)
                {
                    Inventory actorInventory = PlumbBob.SelectedActor.Household.SharedFamilyInventory.Inventory;
                    Inventory.MoveObjectsTo(actorInventory);
                }
                else
                {
                    // In every other case, including normal destruction outside build/buy, the
                    // stored items are destroyed along with the station.
                    Inventory.DestroyItems();
                }
            }
            StopFertilizerEffect();
            StopLightningEffect();
            StopSprinklerEffect();
        }

        // Create an effect that goes along with the various fertilizers
        private void StartFertilizerEffect(float quality)
        {
            // Restarting always clears the previous fertilizer effect first, so repeated
            // composting never stacks effects on this station.
            if (mFertilizerEffect != null)
            {
                StopFertilizerEffect();
            }
            if (mFertilizerEffect == null)
            {
                // Choice of effect follows the averaged strength from GetFertilizerInfo: below 0
                // picks the bad effect, above 150 the sunshine effect, anything from 0 to 150 the
                // dirt effect. For example 200 gives sunshine and 150 gives dirt.
                if (quality < 0)
                {
                    mFertilizerEffect = VisualEffect.Create("store_gardenBadFertilizer");
                }
                else if (quality > 150)
                {
                    mFertilizerEffect = VisualEffect.Create("store_gardenSunshineFertilizer");
                }
                else 
                {
                    mFertilizerEffect = VisualEffect.Create("store_gardenDirtFertilizer");
                }
                // All three effects are attached to the same containment slot on the station.
                mFertilizerEffect.ParentTo(this, Slot.ContainmentSlot_0);
                mFertilizerEffect.Start();
            }
            
        }

        // stop fertilizer effects
        private void StopFertilizerEffect()
        {
            if (mFertilizerEffect != null)
            {
                mFertilizerEffect.Stop();
                mFertilizerEffect.Dispose();
                mFertilizerEffect = null;
            }
        }

        // Create an effect for the lightning flash from the sprinklers
        private void StartLightningEffect()
        {
            // Each sprinkler run, by alarm or by a Sim, restarts this flash effect.
            if (mLightingEffect != null)
            {
                StopLightningEffect();
            }
            if (mLightingEffect == null)
            {
                mLightingEffect = VisualEffect.Create("store_gardenFlash");
                mLightingEffect.ParentTo(this, Slot.ContainmentSlot_0);
                mLightingEffect.Start();
            }
        }
        //
        // stop lightning effects
        //
        private void StopLightningEffect()
        {
            if (mLightingEffect != null)
            {
                mLightingEffect.Stop();
                mLightingEffect.Dispose();
                mLightingEffect = null;
            }
        }

        //
        // create sprinklers effect
        // 
        private void StartSprinklerEffect()
        {
            // Stops the previous spray first so at most one sprinkler effect exists; it keeps
            // running until the next restart or Cleanup.
            if (mSprinklersEffect != null)
            {
                    StopSprinklerEffect();
            }
            if (mSprinklersEffect == null)
            {
                mSprinklersEffect = VisualEffect.Create("store_gardenSprinkler");
                mSprinklersEffect.ParentTo(this, Slot.ContainmentSlot_0);
                mSprinklersEffect.Start();
            }
        }
        // 
        // stop sprinklers effect
        //
        private void StopSprinklerEffect()
        {
            if (mSprinklersEffect != null)
            {
                mSprinklersEffect.Stop();
                mSprinklersEffect.Dispose();
                mSprinklersEffect = null;          
            }
        }
        //
        // Create a spawner for rare seeds
        //
        private void CreateSeedSpawner()
        {
            // Any existing spawner is destroyed first so repeated placements do not leave extra
            // spawners behind.
            DestroySeedSpawner();
            string name = "SeedSpawnerRarity";
            ProductVersion productVersion = ProductVersion.BaseGame;
            string scriptClass = "Sims3.Store.Objects.GardenStation+SeedSpawnerGreenhouse";
            // Creates the object by its script class name; the string must match
            // SeedSpawnerGreenhouse.kScriptClass, where '+' marks a nested type. The object starts
            // out of the world and is placed below.
            mSeedSpawner = GlobalFunctions.CreateObject(name, productVersion, Vector3.OutOfWorld,
                0, Vector3.UnitZ, scriptClass, null) as ObjectSpawner;
            if (mSeedSpawner != null)
            {
                // Parented to a slot on the station and then unparented right away, so the spawner
                // is positioned by that slot but is not attached afterward.
                mSeedSpawner.ParentToSlot(this, (Slot)0xA820F8A0);
                mSeedSpawner.UnParent();
            }
          }

        // 
        // Destroy the object that spawns rare seed packets
        //
        private void DestroySeedSpawner()
        {
            if (mSeedSpawner != null)
            {
                mSeedSpawner.Destroy();
            }
        }

        //
        // Create seed spawner when object is placed by hand
        //
        public override void OnHandToolPlacement()
        {
            // Placing with the hand tool recreates the spawner before the base placement logic
            // runs.
            CreateSeedSpawner();
            base.OnHandToolPlacement();
        }

        /// <summary>
        /// Called on the object when it is finish being placed.  This is not
        /// called when placed with the magic wand, only on succesful placement
        /// with the hand tool.
        /// </summary>
        public override void OnHandToolDragDrop()
        {
            // Drag-drop and pickup both remove the spawner; OnHandToolPlacement makes it again
            // when the station is set down.
            DestroySeedSpawner();
            base.OnHandToolDragDrop();
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            // Picking the station up destroys its spawner so none is left at the old spot.
            DestroySeedSpawner();
            base.OnHandToolPickup(pickupType);
        }

        //
        // Sims stop their current interaction to see the greenhouse
        //
        private void ReactToGreenhouse(Sim s, ReactionBroadcaster broadcaster)
        {
            // Chooses at most one animated reaction, tested in order: a surprised reaction for the
            // first set of traits or the occult type, otherwise an afraid reaction for the second
            // trait or either buff. Every reached Sim then gets the thought balloon and the
            // look-at, whether or not a reaction played.
            GameObject broadcastingObject = broadcaster.BroadcastingObject as GameObject;

            if (s.TraitManager.HasAnyElement(new TraitNames[] { (TraitNames)0x04C800171BD46AA0, (TraitNames)0xB82D0015B9294670, (TraitNames)0xB82D0015B9294350, (TraitNames)0x24FF001C42B6BAC9 }) || s.OccultManager.HasOccultType((OccultTypes)0x100))
            {
                s.PlayReaction(ReactionTypes.Surprised, broadcastingObject, ReactionSpeed.ImmediateWithoutIntendedObject);
            }
            else if (s.TraitManager.HasAnyElement(new TraitNames[] { (TraitNames)0xB82D0015B9294390 }) || s.BuffManager.HasElement((BuffNames)0x804E0047B62F2570) || s.BuffManager.HasElement((BuffNames)0x804E014A0D051380))
            {
                // Same trait and buffs that make TalkToPlants fail its Test.
                s.PlayReaction(ReactionTypes.Afraid, broadcastingObject, ReactionSpeed.ImmediateWithoutIntendedObject);
            }
            // Balloon shows the broadcasting object's own thumbnail at high priority.
            ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(broadcaster.BroadcastingObject.GetThoughtBalloonThumbnailKey());
            balloonData.mPriority = ThoughtBalloonPriority.High;
            s.ThoughtBalloonManager.ShowBalloon(balloonData);
            s.LookAtManager.ConsiderReactionLookAt(broadcastingObject, 90, LookAtJointFilter.Head);
        }
        #endregion

        #region Operations
        /// <summary>
        /// Boost all plants within the tunable radius.
        /// </summary>
        public void DoBonusGrowth()
        {
            // Called by the daily alarm; it runs one extra growth evaluation for each plant in
            // range, on top of whatever growth the plant does itself.
            List<Plant> list = GetAffectedPlants();
            foreach (Plant plant in list)
            {
                plant.EvaluatePlantGrowth();
            }
        }

        //
        // Water all plants within the tunable radius when the alarm fires
        //
        public void DoSprinklers()
        {
            // Alarm version: effects always start, even when no plant is in range, and each plant
            // in range is set to full water. No watering event is sent because no Sim is involved.
            StartLightningEffect();
            StartSprinklerEffect();
            List<Plant> list = GetAffectedPlants();
            if (list.Count > 0)
            {
                foreach (Plant plant in list)
                {
                    // Sets the level straight to 100, so plants in range are fully watered
                    // whatever they had before.
                    plant.WaterLevel = 100;
                 }
            }
        }

        /// <summary>
        /// Water all plants within the tunable radius when Actor watered plants
        /// </summary>
        /// <param name="Actor"></param>
        public void DoSprinklers(Sim Actor)
        {
            // Same watering as the alarm version, plus a kWateredPlant event per plant credited to
            // the acting Sim.
            StartLightningEffect();
            StartSprinklerEffect();
            List<Plant> list = GetAffectedPlants();
            if (list.Count > 0)
            {
                foreach (Plant plant in list)
                {
                    plant.WaterLevel = 100;
                    EventTracker.SendEvent(EventTypeId.kWateredPlant, Actor, plant);
                }
            }
        }

        public void DoMegaphone(Sim Actor)
        {
            // Each plant rolls on its own; a success adds 0.1 to QualityLevel. The Actor parameter
            // is not read.
            List<Plant> list = GetAffectedPlants();
            if (list.Count > 0)
            {
                foreach (Plant plant in list)
                {
                    if (RandomUtil.RandomChance(kTalkToPlantsImproveQualityChance))
                    {
                        plant.QualityLevel += 0.1f;
                    }
                }
            }
        }
        #endregion

        #region Helper Methods

        //
        // For finding plants in same room
        //
        List<Plant> GetAffectedPlants()
        {
            // A plant counts only when it shares the station's RoomId and is strictly closer than
            // kEffectRadius; with the default 5, a plant 4.9 away counts and one exactly 5 away
            // does not.
            List<Plant> plantsToShow = new List<Plant>();
            // Copies the lot query into a new list before looping over it.
            List<Plant> plants = new List<Plant>((IEnumerable<Plant>)LotCurrent.GetObjects<Plant>());

            foreach (Plant plant in plants)
            {
                // Room check comes first, so a plant just behind a wall is excluded even when it
                // is within the radius.
                if (RoomId == plant.RoomId)
                {
                    float distanceBetweenPlants = GetDistanceToObject(plant);
                    if (distanceBetweenPlants < kEffectRadius)
                    {
                        plantsToShow.Add(plant);
                    }
                }
            }
            return plantsToShow;
        }

        //
        // For finding greenhouses in same room to share effects
        //
        List<GardenStation> GetNearbyGreenhouses()
        {
            // Uses the same same-room and strict-distance test as GetAffectedPlants, but with
            // kMultiGreenhouseRadius. The calling station is in the lot list at distance zero, so
            // it is in the result too, and interactions therefore act on it through this list.
            List<GardenStation> nearbyGreenhouses = new List<GardenStation>();
            List<GardenStation> greenhouse = new List<GardenStation>((IEnumerable<GardenStation>)LotCurrent.GetObjects<GardenStation>());

            foreach (GardenStation station in greenhouse)
            {
                if (RoomId == station.RoomId)
                {
                    float distanceBetweenPlants = GetDistanceToObject(station);
                    if (distanceBetweenPlants < kMultiGreenhouseRadius)
                    {
                        nearbyGreenhouses.Add(station);
                    }
                }
            }
            return nearbyGreenhouses;
        }

        //
        // Detect if item is a "fertilizer"
        //
        private static bool IsFertilizer(IGameObject obj, object customData)
        {
            // Any object with a fertilizer component counts; customData is ignored, as
            // ItemTestFunction callers need the two-argument signature.
            FertilizerComponent fertComp = obj.FertilizerComp;
            if (fertComp != null)
            {
                return true;
            }
            return false;
        }

        //
        // Detect if item is a not a "fertilizer"
        //
        private static bool IsNotFertilizer(IGameObject obj, object customData)
        {
            // Used with Inventory.Find so that finding even one non-fertilizer item rejects the
            // whole inventory.
            return !IsFertilizer(obj, customData);
            
        }

        //
        // Detect if item is a PvZ sun.
        //
        private static bool IsPvZSun(IGameObject obj, object customData)
        {
            // Matches on the object's exact resource key alone, with no check on fertilizer
            // values.
            ResourceKey key = new ResourceKey(0xf5888, 0x319e4f1d, 0x1000000);
            if (obj.GetResourceKey() == key)
            {
                return true;
            }
            return false;
        }
        //
        // Checks to see if all items are pvZ sun
        //
        bool IsAllPvZSun()
        {
            
            // True only when the number of matching items equals kMaxObjectsInInventory; with the
            // default 3, two matching items and one other item give false.
            if (Inventory.FindAll<IGameObject>(false, new ItemTestFunction(IsPvZSun)).Count != kMaxObjectsInInventory)
            {
                return false;
            }
            return true;
        }
        //
        // Check if at least a single item in inventory is a valid fertilizer
        //
        bool IsInventoryValidFertilizer()
        {
            // Despite the method name, this needs every stored item to be a fertilizer: false when
            // empty, and false as soon as one item has no fertilizer component.
            if (Inventory.IsEmpty)
            {
                return false;
            }
            // Find returns the first item that passes IsNotFertilizer, so a non-null result means
            // at least one item fails.
            if (Inventory.Find<IGameObject>(new ItemTestFunction(IsNotFertilizer))!=null)
            {
                return false;
            }
            return true;
        }

        //
        // Combine all fertilizer strengths and days to produce cumulative fertilizer effect
        //
        void GetFertilizerInfo(out float strength, out int days)
        {
            // Outputs start at zero, so an inventory with no fertilizers yields strength 0 and
            // days 0.
            strength = 0f;
            days = 0;
            float aveDays = 0;
            // Only items with a fertilizer component are summed; any other item adds nothing.
            List<IGameObject> objects = Inventory.FindAll<IGameObject>(false, new ItemTestFunction(IsFertilizer));

            if (objects.Count > 0)
            {
                foreach(IGameObject obj in objects)
                {
                    if (obj.FertilizerComp != null)
                    {
                        strength += obj.FertilizerComp.FertilizerValue;
                        aveDays += obj.FertilizerComp.FertilizerDays;
                    }
                }
                // Divides by capacity, not by the number of items found. UseComposter only runs
                // when the inventory is full and all fertilizer, so the divisor then equals the
                // item count. Example: values 30, 60 and 90 give 180 / 3 = 60.
                strength /= kMaxObjectsInInventory;
                aveDays /= kMaxObjectsInInventory;
                // Days are rounded half up: days 2, 3 and 3 average 8 / 3 = 2.67, plus 0.5 is
                // 3.17, truncated to 3.
                days = (int)(aveDays+0.5f);
            }
        }

        //
        // For checking seed identifications
        //
        static bool HasUnidentifiedSeeds(Sim actor)
        {
            // Scans ingredient seeds first, then non-ingredient plantables, and returns true at
            // the first seed whose type is not yet Exposed to the player. Seeds with no plantable
            // component are skipped.
            List<Ingredient> objects = actor.Inventory.FindAll<Ingredient>(false);
            PlantableComponent plantableComponent;
            foreach (Ingredient ingredient in objects)
            {
                if (ingredient.IsSeed)
                {
                    plantableComponent = ingredient.Plantable;
                    if (plantableComponent != null && plantableComponent.PlayerKnowledgeOfPlantableType != PlayerDisclosure.Exposed)
                    {
                        return true;
                    }
                }
            }

            // Second pass covers seeds that are not ingredients, using the same knowledge check.
            List<PlantableNonIngredient> list2 = actor.Inventory.FindAll<PlantableNonIngredient>(false);
            foreach (PlantableNonIngredient nonIngredient in list2)
            {
                if (nonIngredient.IsSeed)
                {
                    PlantableComponent component2 = nonIngredient.Plantable;
                    if (component2 != null && component2.PlayerKnowledgeOfPlantableType != PlayerDisclosure.Exposed)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Interactions
        //
        // Run sprinklers on all plants nearby in same room.
        //
        sealed private class WaterPlants : ImmediateInteraction<Sim, GardenStation>
        {
            sealed private class Definition : InteractionDefinition<Sim, GardenStation, WaterPlants>
            {
                /// <summary>
                /// Greys the interaction out when this station has no plants in its own radius,
                /// although Run then waters through every nearby station.
                /// </summary>
                protected override bool Test(Sim a, GardenStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GreyedOutTooltipCallback callbackNoNearbyPlants = null;
                    if (target.GetAffectedPlants().Count == 0)
                    {
                        // The local is always null at this point, so this simply sets a lambda
                        // that builds the localized "NoNearbyPlants" tooltip only when it is
                        // shown.
                        greyedOutTooltipCallback = callbackNoNearbyPlants ?? (callbackNoNearbyPlants = () => LocalizeString(a.IsFemale, "NoNearbyPlants", new object[] { a }));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, GardenStation target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "WaterPlants", new object[] { actor });
                }
            }

            protected override bool Run()
            {
                // Every station in range, this one included, runs its sprinklers and sends
                // watering events credited to the Actor.
                List<GardenStation> list = Target.GetNearbyGreenhouses();
                foreach (GardenStation station in list)
                {
                    station.DoSprinklers(Actor);
                }
                return true;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
            public static readonly InteractionDefinition Singleton = new WaterPlants.Definition();
        }

        //
        // For buffing plants in area with megaphone.
        //
        sealed private class TalkToPlants : Interaction<Sim, GardenStation>
        {
            sealed private class Definition : InteractionDefinition<Sim, GardenStation, TalkToPlants>
            {
                /// <summary>
                /// Fails with no tooltip for Sims with the trait or either buff checked in
                /// ReactToGreenhouse; otherwise it needs at least one plant in this station's
                /// radius.
                /// </summary>
                protected override bool Test(Sim a, GardenStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GreyedOutTooltipCallback callbackNoNearbyPlants = null;
                    if (a.TraitManager.HasElement((TraitNames)0xB82D0015B9294390) || a.BuffManager.HasElement((BuffNames)0x804E0047B62F2570) || a.BuffManager.HasElement((BuffNames)0x804E014A0D051380))
                    {
                        return false;
                    }
                    if (target.GetAffectedPlants().Count == 0)
                    {
                        greyedOutTooltipCallback = callbackNoNearbyPlants ?? (callbackNoNearbyPlants = () => LocalizeString(a.IsFemale, "NoNearbyPlants", new object[] { a }));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, GardenStation target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "TalkToPlants", new object[] { actor });
                }
            }

            ObjectGuid mMegaphoneGuid;

            protected override bool Run()
            {
                // Children use a different routing slot from adults; IdentifySeeds uses the same
                // pair, UseComposter uses slots 1 and 3.
                Slot routeSlot = Slot.RoutingSlot_0;
                if (Actor.SimDescription.Child)
                {
                    routeSlot = Slot.RoutingSlot_2;
                }
                // If routing fails or the slot is in use, Run ends before any prop is created, and
                // Cleanup then finds no megaphone to remove.
                if (!Actor.RouteToSlotAndCheckInUse(Target, routeSlot))
                {
                    return false;
                }

                // Pushes other Sims within 2 units away from the Actor's spot before the
                // animation.
                Actor.PushSims(Actor.Position, 2f, true);
                // Interaction cannot be cancelled by the player once the animation sequence
                // starts, so the prop and effects below always run through to the exit animation.
                CancellableByPlayer = false;
                // Skills are added before the animation and effects, so the Sim has both skills by
                // the time the state machine starts.
                Actor.SkillManager.AddElement(SkillNames.Gardening);
                Actor.SkillManager.AddElement((SkillNames)0x40);
                base.StandardEntry();
                base.EnterStateMachine("gardeningstation_store", "PlayerEnter", "x", "GardenStationStore");
                // Megaphone prop is created out of the world; the state machine places it once it
                // is bound as a prop actor.
                mMegaphoneGuid = GlobalFunctions.CreateProp("GardenStationMegaphone", (ProductVersion)0xFFFFFFFF, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                GameObject obj2 = GameObject.GetObject(mMegaphoneGuid);
                if (obj2 != null)
                {
                    obj2.AddToUseList(Actor);
                }
                // Binds the prop to the state machine by this exact actor name, which has to match
                // the name the animation uses.
                mCurrentStateMachine.SetPropActor("GardenStaionMegaphone", mMegaphoneGuid);
                BeginCommodityUpdates();
                AnimateSim("TalkToPlants");
                // Same buff call as at the end of DoComposting, so both interactions give the Sim
                // the same buff.
                Actor.BuffManager.AddElement((BuffNames)0xCA9D002E1F09AB10, (Origin)0xCA9D002E1F09AB90, ProductVersion.EP3, (TraitNames)0xCA9D012E1F09AAC0);
                EventTracker.SendEvent(EventTypeId.kUsedMotivationalDevice, Actor);
                // Megaphone rolls run for every station in range, so a plant inside the radius of
                // two stations gets two chances to improve.
                List<GardenStation> list = Target.GetNearbyGreenhouses();
                foreach (GardenStation station in list)
                {
                    station.DoMegaphone(Actor);
                }

                // Result is always true once the animation starts; the early returns above are the
                // only failure paths.
                bool succeeded = true;
                AnimateSim("PlayerExit");
                base.EndCommodityUpdates(succeeded);
                base.StandardExit();
                return succeeded;
            }

            public override void Cleanup()
            {
                // Removes the megaphone prop after every run: it is hidden, detached and
                // destroyed. The null check covers runs that stopped before the prop existed.
                GameObject obj2 = GameObject.GetObject(mMegaphoneGuid);
                if (obj2 != null)
                {
                    obj2.SetOpacity(0f, 0f);
                    obj2.UnParent();
                    obj2.Destroy();
                }
                base.Cleanup();
            }

            public static readonly InteractionDefinition Singleton = new TalkToPlants.Definition();
        }

        //
        // For playing out animations and results of identifying seeds.
        //
        sealed private class IdentifySeeds : Interaction<Sim, GardenStation>
        {
            sealed private class Definition : InteractionDefinition<Sim, GardenStation, IdentifySeeds>
            {
                protected override bool Test(Sim a, GardenStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GreyedOutTooltipCallback callbackNoUnknownSeeds = null;
                    // Available only while the Sim carries at least one seed whose type is still
                    // unknown; otherwise it is greyed out with "NoUnknownSeeds".
                    if (!HasUnidentifiedSeeds(a))
                    {
                        greyedOutTooltipCallback = callbackNoUnknownSeeds ?? (callbackNoUnknownSeeds = () => LocalizeString(a.IsFemale, "NoUnknownSeeds", new object[] { a }));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, GardenStation target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "IdentifySeeds", new object[] { actor });
                }
            }

            ObjectGuid mMagnifierGuid;

            // mostly skill stuff
            private bool IsIdentifySuccessful()
            {
                // Chance is a percent built from three parts. Example: gardening level 6 gives 65;
                // a matching career at level 3 adds 20 for 85; the trait penalty brings it to 70.
                float chance = 0;
                int skillLevel = 0;

                // A Sim without the gardening skill stays at level 0, which gives 10 with the
                // default table. Run adds the skill before calling this, so that path is rarely
                // taken.
                if (Actor.SkillManager.HasElement(SkillNames.Gardening))
                {
                    skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Gardening);
                }
                // Skill level is clamped into the table's index range so any level above 10 uses
                // the last entry and never indexes past the array.
                if (skillLevel < 0)
                {
                    skillLevel = 0;
                }
                if (skillLevel >= kIdentifySeedsChance.Length)
                {
                    skillLevel = kIdentifySeedsChance.Length - 1;
                }

                // Base chance comes from the skill table alone; the career bonus and trait penalty
                // are added on top.
                chance += kIdentifySeedsChance[skillLevel];

                // bonus for gardeners!
                SkillBasedCareer career = Actor.OccupationAsSkillBasedCareer;

                // Bonus applies only when the Sim's skill-based occupation has this exact guid;
                // its career level is clamped into the bonus table the same way.
                if (career != null && career.Guid == (OccupationNames)0xDCB8002F363D06D0)
                {
                    int careerLevel = career.CareerLevel;
                    if (careerLevel < 0)
                    {
                        careerLevel = 0;
                    }
                    if (careerLevel >= kIdentifySeedsSelfEmployedBonus.Length)
                    {
                        careerLevel = kIdentifySeedsSelfEmployedBonus.Length - 1;
                    }
                    chance += kIdentifySeedsSelfEmployedBonus[careerLevel];
                }

                // penalty for hating outdoors
                if (Actor.TraitManager.HasAnyElement(new TraitNames[] { (TraitNames)0xB82D0015B9294390 }))
                {
                    // Penalty applies for the single trait listed; it is the same trait that
                    // blocks TalkToPlants.
                    chance += kIdentifySeedsHateOutdoorPenalty;
                }
                // One roll decides the result for all seeds at once.
                return RandomUtil.RandomChance(chance);
            }

            // Identify all seeds in inventory, called on successfull determination
            // from IsIdentifySuccessful()
            private void DoIdentifySeeds()
            {
                // Marks every seed in the Actor's inventory as known, both ingredient seeds and
                // non-ingredient plantables, not only the first one found.
                List<Ingredient> objects = Actor.Inventory.FindAll<Ingredient>(false);
                foreach (Ingredient ingredient in objects)
                {
                    if (ingredient.IsSeed)
                    {
                        PlantableComponent component = ingredient.Plantable;
                        if (component != null)
                        {
                            component.PlayerKnowledgeOfPlantableType = PlayerDisclosure.Exposed;
                        }
                    }
                }

                List<PlantableNonIngredient> list2 = Actor.Inventory.FindAll<PlantableNonIngredient>(false);
                foreach (PlantableNonIngredient nonIngredient in list2)
                {
                    if (nonIngredient.IsSeed)
                    {
                        PlantableComponent component2 = nonIngredient.Plantable;
                        if (component2 != null)
                        {
                            component2.PlayerKnowledgeOfPlantableType = PlayerDisclosure.Exposed;
                        }
                    }
                }
            }
            /// <summary>
            /// Same route, prop and state machine steps as TalkToPlants, with the magnifier prop; a
            /// single roll then identifies all seeds or none.
            /// </summary>
            protected override bool Run()
            {
                Slot routeSlot = Slot.RoutingSlot_0;
                if (Actor.SimDescription.Child)
                {
                    routeSlot = Slot.RoutingSlot_2;
                }
                if (!Actor.RouteToSlotAndCheckInUse(Target, routeSlot))
                {
                    return false;
                }

                // Gardening skill is added before IsIdentifySuccessful, so the skill lookup there
                // finds the skill.
                CancellableByPlayer = false;
                Actor.SkillManager.AddElement(SkillNames.Gardening);
                Actor.SkillManager.AddElement((SkillNames)0x40);
                base.StandardEntry();
                base.EnterStateMachine("gardeningstation_store", "PlayerEnter", "x", "GardenStationStore");
                mMagnifierGuid = GlobalFunctions.CreateProp("GardenStationMagnifier", (ProductVersion)0xFFFFFFFF, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                GameObject obj2 = GameObject.GetObject(mMagnifierGuid);
                if (obj2 != null)
                {
                    obj2.AddToUseList(Actor);
                }
                mCurrentStateMachine.SetPropActor("GardenStaionMagnifier", mMagnifierGuid);
                BeginCommodityUpdates();
                // Main animation plays before the roll; on failure a second fail animation plays
                // before the shared exit.
                AnimateSim("IdentifySeeds");
                // On success every unknown seed is revealed and a positive notification is shown
                // if the Sim is selectable.
                if (IsIdentifySuccessful())
                {
                    DoIdentifySeeds();
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "IdentifySuccess", new object[] { Actor }), NotificationStyle.kGameMessagePositive);
                }
                else 
                {
                    // Failure leaves the seeds as they were; the interaction still returns true,
                    // so a failed roll counts as a finished interaction.
                    AnimateSim("IdentifySeeds_Fail");
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "IdentifyFailed", new object[] { Actor }), NotificationStyle.kGameMessageNegative);
                }
                bool succeeded = true;
                EndCommodityUpdates(succeeded);
                AnimateSim("PlayerExit");
                StandardExit();
                return succeeded;
            }

            public override void Cleanup()
            {
                // Same prop removal as TalkToPlants.Cleanup, here for the magnifier.
                GameObject obj2 = GameObject.GetObject(mMagnifierGuid);
                if (obj2 != null)
                {
                    obj2.SetOpacity(0f, 0f);
                    obj2.UnParent();
                    obj2.Destroy();
                }
                base.Cleanup();
            }

            public static readonly InteractionDefinition Singleton = new IdentifySeeds.Definition();
        }

        //
        // Open the compomsoter inventory
        sealed private class OpenCompomposter : ImmediateInteraction<Sim, GardenStation>
        {
            [DoesntRequireTuning]
            sealed private class Definition : InteractionDefinition<Sim, GardenStation, OpenCompomposter>
            {
                protected override bool Test(Sim a, GardenStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only humans older than toddlers can open the inventory.
                    if (!a.IsHuman)
                    {
                        return false;
                    }
                    if (a.SimDescription.ToddlerOrBelow)
                    {
                        return false;
                    }
                    // Hidden while this station's inventory is already the HUD's secondary
                    // inventory, so the option is not offered a second time.
                    HudModel hudModel = Responder.Instance.HudModel as HudModel;
                    if (hudModel.SecondaryInventory != null && hudModel.SecondaryInventory == target.InventoryComp.InventoryUIModel)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, GardenStation target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "OpenInteractionName", new object[0]);
                }
            }

            protected override bool Run()
            {
                // Opens the station's inventory in the HUD so the player can add or remove items
                // directly.
                HudModel.OpenObjectInventoryForOwner(Target);
                return true;
            }
            public static readonly InteractionDefinition Singleton = new OpenCompomposter.Definition();
        }

        //
        // For Using fertilizers in inventory after playing out animation.
        
        sealed private class UseComposter : Interaction<Sim, GardenStation>
        {
            sealed private class Definition : InteractionDefinition<Sim, GardenStation, UseComposter>
            {
                protected override bool Test(Sim a, GardenStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Checks run in a fixed order and the first failure sets the tooltip: no
                    // nearby plants, then empty inventory, then not full, then not all fertilizer.
                    // For example an inventory with one item reports "NotFull", not
                    // "NotValidFertilizer".
                    GreyedOutTooltipCallback callbackNoNearbyPlants = null;
                    GreyedOutTooltipCallback callbackComposterEmpty = null;
                    GreyedOutTooltipCallback callbackNotFull = null;
                    GreyedOutTooltipCallback callbackNotValidFertilizer = null;

                    if (target.GetAffectedPlants().Count == 0)
                    {
                        greyedOutTooltipCallback = callbackNoNearbyPlants ?? (callbackNoNearbyPlants = () => LocalizeString(a.IsFemale, "NoNearbyPlants", new object[] { a }));
                        return false;
                    }
                    if (target.Inventory.IsEmpty)
                    {
                        greyedOutTooltipCallback = callbackComposterEmpty ?? (callbackComposterEmpty = () => LocalizeString(a.IsFemale, "ComposterEmpty", new object[] { a }));
                        return false;
                    }
                    // Full means at least kMaxObjectsInInventory stored items; GetFertilizerInfo
                    // and IsAllPvZSun rely on this count.
                    if (target.Inventory.NumItemsStored < kMaxObjectsInInventory)
                    {
                        greyedOutTooltipCallback = callbackNotFull ?? (callbackNotFull = () => LocalizeString(a.IsFemale, "NotFull", new object[] { a }));
                        return false;
                    }
                    // Any one item without a fertilizer component fails here with
                    // "NotValidFertilizer".
                    if(!target.IsInventoryValidFertilizer())
                    {
                        greyedOutTooltipCallback = callbackNotValidFertilizer ?? (callbackNotValidFertilizer = () => LocalizeString(a.IsFemale, "NotValidFertilizer", new object[] { a }));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, GardenStation target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "UseComposter", new object[] { actor });
                }
            }
            //
            // Do actual composting (imbueing the plants with oomf from the fertilizer)
            private void DoComposting()
            {
                // Computes one averaged dose from the whole inventory and applies it to every
                // plant of every station in range, then destroys the inventory contents.
                float strength;
                int days;
                Target.GetFertilizerInfo(out strength, out days);
                // Checked before anything is applied or destroyed, so the growth-stage bonus below
                // depends on the full inventory being IsPvZSun items.
                bool isPvZ = Target.IsAllPvZSun();
                // Only the first stored item is passed to each FertilizePlantEvent; the strength
                // and days come from all items.
                IGameObject fertilizer = Target.Inventory.Find<IGameObject>();
                List<GardenStation> list = Target.GetNearbyGreenhouses();
                foreach (GardenStation station in list)
                {
                    // Each station in range starts an effect picked from the same averaged
                    // strength.
                    station.StartFertilizerEffect(strength);
                    List<Plant> list2 = station.GetAffectedPlants();
                    foreach (Plant plant in list2)
                    {
                        // Event is sent before the fertilizer is applied, once per plant.
                        EventTracker.SendEvent(new FertilizePlantEvent(EventTypeId.kSprayPlant, Actor, plant, fertilizer));
                        // Every plant in range gets the same strength and days, and its weeds are
                        // cleared.
                        plant.ApplyFertilizer(strength, days);
                        plant.HasWeeds = false;
                        // With all IsPvZSun items, each plant not yet at Harvest moves up one
                        // growth stage.
                        if (isPvZ && plant.GrowthState != PlantGrowthState.Harvest)
                        {
                            // Relies on PlantGrowthState values being ordered so that +1 is the
                            // next stage; the clamp keeps the result from going past Harvest.
                            PlantGrowthState newstate = plant.GrowthState + 1;
                            if (newstate > PlantGrowthState.Harvest)
                            {
                                newstate = PlantGrowthState.Harvest;
                            }
                            // OmniPlant and MoneyTree are never advanced into Harvest by this
                            // bonus; they keep their current stage.
                            if (((plant is OmniPlant) || (plant is MoneyTree)) && newstate == PlantGrowthState.Harvest)
                            {
                                continue;
                            }
                            plant.SetGrowthState(newstate);
                        }
                    }
                }
                // Buff is given once per composting run, however many plants or stations were
                // affected.
                Actor.BuffManager.AddElement((BuffNames)0xCA9D002E1F09AB10, (Origin)0xCA9D002E1F09AB90, ProductVersion.EP3, (TraitNames)0xCA9D012E1F09AAC0);
                // All stored items are used up in one run, so the next run needs a new full set.
                Target.Inventory.DestroyItems();
            }

            protected override bool Run()
            {
                // Composting uses slots 1 and 3, apart from the slots the other interactions use.
                Slot routeSlot = Slot.RoutingSlot_1;
                if (Actor.SimDescription.Child)
                {
                    routeSlot = Slot.RoutingSlot_3;
                }
                if (!Actor.RouteToSlotAndCheckInUse(Target, routeSlot))
                {
                    return false;
                }
                // Fullness and fertilizer checks are repeated after routing, since the inventory
                // can change while the Sim walks over.
                if (Target.Inventory.NumItemsStored < kMaxObjectsInInventory)
                {
                    return false;
                }
                if (!Target.IsInventoryValidFertilizer())
                {
                    return false;
                }
                // Same non-cancellable entry as the other animated interactions; DoComposting runs
                // right after the animation.
                CancellableByPlayer = false;
                base.StandardEntry();
                base.EnterStateMachine("gardeningstation_store", "PlayerEnter", "x", "GardenStationStore");
                BeginCommodityUpdates();
                AnimateSim("UseComposter");
                DoComposting();
                bool succeeded = true;
                EndCommodityUpdates(succeeded);
                AnimateSim("PlayerExit");
                StandardExit();
                return succeeded;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
            public static readonly InteractionDefinition Singleton = new UseComposter.Definition();
        }
        #endregion

        #region Carryable Prop
        /// <summary>
        /// This is the prop that is equipped when the Sim routes to the
        /// object and is carried along.
        /// </summary>
        [RuntimeExport]
        public class GardenStationProp : GameObject, ICarryable
        {
            /// <summary>
            /// Package and script class names for this prop; kScriptClass uses '+' because the prop
            /// is a type nested in GardenStation.
            /// </summary>
            public const string kPackageName      = "GardenStationProp";
            public const string kScriptClass      = "Sims3.Store.Objects.GardenStation+GardenStationProp";

            /// <summary>
            /// Gives the prop an interaction that Sims can never pick: Test always returns false
            /// and Run throws.
            /// </summary>
            private sealed class InteractionProxy : Interaction<Sim, GardenStationProp>
            {
                [DoesntRequireTuning]
                sealed private class Definition : InteractionDefinition<Sim, GardenStationProp, InteractionProxy>
                {
                    protected override string GetInteractionName(Sim a, GardenStationProp target, InteractionObjectPair interaction)
                    {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, GardenStationProp Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return false;
                    }
                }

                protected override bool Run()
                {
                    throw new NotImplementedException("This interaction should never be run");
                }
              
                public static readonly InteractionDefinition Singleton = new InteractionProxy.Definition();
            }

            static GardenStationProp()
            {
            }

            public GardenStationProp()
            {
            }

            public override void OnCreation()
            {
                base.OnCreation();
            }

            public override void OnStartup()
            {
                // Registers the proxy so the prop carries an interaction that never passes its
                // Test.
                AddInteraction(InteractionProxy.Singleton);
            }

            /// <summary>
            /// Always reports not in use; when read while the prop has no parent, it also destroys
            /// the prop.
            /// </summary>
            public override bool InUse
            {
                get
                {
                    if (Parent == null)
                    {
                        ((ScriptObject)this).Destroy();
                    }
                    return false;
                }
            }

            /// <summary>
            /// Prop is made invisible at once before it is destroyed, both here and in Destroy and
            /// DoReset.
            /// </summary>
            public override void Dispose()
            {
                SetOpacity(0f, 0f);
                ((ScriptObject)this).Destroy();
                base.Dispose();
            }

            public override void Destroy()
            {
                SetOpacity(0f, 0f);
                base.Destroy();
            }

            /// <summary>
            /// A reset hides and destroys the prop, then runs the base reset.
            /// </summary>
            protected override void DoReset(ResetInformation resetInformation)
            {
                SetOpacity(0f, 0f);
                ((ScriptObject)this).Destroy();
                base.DoReset(resetInformation);
            }

            /// <summary>
            /// Radius used when a Sim routes to this object while carrying it.
            /// </summary>
            public float CarryRouteToObjectRadius
            {
                get
                {
                    return 0.45f;
                }
            }

            public string CarryModelName
            {
                get
                {
                    return "default";
                }
            }
        }
        #endregion

        #region Seed Spawner
        /// <summary>
        /// Spawner subclass that CreateSeedSpawner makes by script class name; it changes only
        /// where its tuning comes from.
        /// </summary>
        [RuntimeExport]
        public class SeedSpawnerGreenhouse : SeedSpawnerRarity
        {
            /// <summary>
            /// Must match the scriptClass string in CreateSeedSpawner, or CreateObject cannot find
            /// this class.
            /// </summary>
            new public const string kScriptClass  = "Sims3.Store.Objects.GardenStation+SeedSpawnerGreenhouse";
            /// <summary>
            /// Returns the station's static tunable, so every spawner of this class shares the one
            /// kTuningSeedSpawner.
            /// </summary>
            public override SeedSpawnerTuning TuningSeedSpawner
            {
                get
                {
                    return kTuningSeedSpawner;
                }
            }
        }
        #endregion
   }
}
