// Part of the game stand-in: the host that does the game's part. It makes the world, creates
// objects as the game would, runs their interactions on cooperative tasks and keeps the trace.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace StandIn
{
    /// <summary>The game's tasks: each runs on its own thread, one at a time. A task gives way
    /// in Sleep; the host then moves the clock to the earliest wake-up, firing the alarms that
    /// fall due, and resumes that task.</summary>
    public sealed class Scheduler
    {
        private sealed class Fiber
        {
            public readonly SemaphoreSlim Go = new SemaphoreSlim(0);
            public long Wake;
            public long Seq;
            public bool Done;
            public Sim Sim;
        }

        private sealed class Alarm
        {
            public AlarmHandle Handle;
            public long Due;
            public long Repeat;
            public long Seq;
            public AlarmTimerCallback Callback;
        }

        [ThreadStatic] private static Fiber tCurrent;
        private readonly SemaphoreSlim mHostTurn = new SemaphoreSlim(0);
        private readonly List<Fiber> mFibers = new List<Fiber>();
        private readonly List<Alarm> mAlarms = new List<Alarm>();
        private long mSeq;

        private static long sClockEnd;

        /// <summary>The game's clock runs on from one host's world to the next, as the game's
        /// static state does: each world begins at the next midnight.</summary>
        public Scheduler()
        {
            long day = SimClock.ConvertToTicks(1, TimeUnit.Days);
            Began = Now = (sClockEnd / day + 1) * day;
        }

        public long Now
        {
            get { return mNow; }
            private set { mNow = value; sClockEnd = Math.Max(sClockEnd, value); }
        }

        private long mNow;

        /// <summary>The clock's time when this host's world began.</summary>
        public readonly long Began;

        public void Start(Action body, Sim sim)
        {
            Fiber fiber = new Fiber { Wake = Now, Seq = ++mSeq, Sim = sim };
            mFibers.Add(fiber);
            Thread thread = new Thread(delegate()
            {
                fiber.Go.Wait();
                tCurrent = fiber;
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    Host.Log("error: " + e);
                }
                finally
                {
                    fiber.Done = true;
                    mHostTurn.Release();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>The sim whose task runs now, if a sim's.</summary>
        public Sim CurrentSim
        {
            get { return tCurrent != null ? tCurrent.Sim : null; }
        }

        public bool HasTask(Sim sim)
        {
            return mFibers.Exists(delegate(Fiber f) { return f.Sim == sim && !f.Done; });
        }

        /// <summary>Gives way for at least one tick; outside a task it returns at once.</summary>
        public void Sleep(uint ticks)
        {
            Fiber fiber = tCurrent;
            if (fiber == null)
            {
                return;
            }
            fiber.Wake = Now + Math.Max(1, ticks);
            fiber.Seq = ++mSeq;
            mHostTurn.Release();
            fiber.Go.Wait();
        }

        public AlarmHandle AddAlarm(long delay, long repeat, AlarmTimerCallback callback, string name)
        {
            Alarm alarm = new Alarm { Handle = AlarmHandle.Next(), Due = Now + Math.Max(0, delay), Repeat = repeat, Seq = ++mSeq, Callback = callback };
            mAlarms.Add(alarm);
            return alarm.Handle;
        }

        /// <summary>The time until the alarm is due, or 0 when it is no more.</summary>
        public float TimeLeft(AlarmHandle handle, TimeUnit unit)
        {
            Alarm alarm = mAlarms.Find(delegate(Alarm a) { return a.Handle == handle; });
            return alarm == null ? 0f : SimClock.ConvertFromTicks(alarm.Due - Now, unit);
        }

        public void RemoveAlarm(AlarmHandle handle)
        {
            mAlarms.RemoveAll(delegate(Alarm a) { return a.Handle == handle; });
        }

        /// <summary>Moves the clock to time, firing each alarm that falls due on the way; stops
        /// early, and returns false, when an alarm has woken a task.</summary>
        public bool AdvanceTo(long time)
        {
            while (true)
            {
                Alarm next = null;
                foreach (Alarm a in mAlarms)
                {
                    if (a.Due <= time && (next == null || a.Due < next.Due || (a.Due == next.Due && a.Seq < next.Seq)))
                    {
                        next = a;
                    }
                }
                if (next == null)
                {
                    break;
                }
                Now = Math.Max(Now, next.Due);
                if (next.Repeat > 0)
                {
                    next.Due += next.Repeat;
                    next.Seq = ++mSeq;
                }
                else
                {
                    mAlarms.Remove(next);
                }
                try
                {
                    next.Callback();
                }
                catch (Exception e)
                {
                    Host.Log("error: " + e);
                }
                if (mFibers.Exists(delegate(Fiber f) { return !f.Done && f.Wake <= Now; }))
                {
                    return false;
                }
            }
            Now = Math.Max(Now, time);
            return true;
        }

        /// <summary>Whether the tasks and alarms are running now.</summary>
        public bool Running { get; private set; }

        /// <summary>Runs the tasks that are awake now, each to its next wait; the clock and the
        /// alarms stand still.</summary>
        public void RunAwake()
        {
            Running = true;
            Fiber next;
            while ((next = mFibers.Find(delegate(Fiber f) { return !f.Done && f.Wake <= Now; })) != null)
            {
                next.Go.Release();
                mHostTurn.Wait();
            }
            Running = false;
        }

        /// <summary>Runs the tasks until no sim has work and no task is awake; false when the
        /// bound on simulated time is reached first. With untilBound, runs on to the bound.</summary>
        public bool RunUntilIdle(long bound, bool untilBound = false)
        {
            Running = true;
            try
            {
                return RunTasks(bound, untilBound);
            }
            finally
            {
                Running = false;
            }
        }

        private bool RunTasks(long bound, bool untilBound)
        {
            while (true)
            {
                mFibers.RemoveAll(delegate(Fiber f) { return f.Done; });
                Fiber next = null;
                foreach (Fiber f in mFibers)
                {
                    if (next == null || f.Wake < next.Wake || (f.Wake == next.Wake && f.Seq < next.Seq))
                    {
                        next = f;
                    }
                }
                if (!untilBound && (next == null || (next.Wake > Now && !mFibers.Exists(delegate(Fiber f) { return f.Sim != null; }))))
                {
                    if (!mAlarms.Exists(delegate(Alarm a) { return a.Due <= Now; }))
                    {
                        return true;
                    }
                    AdvanceTo(Now);
                    continue;
                }
                if (next == null || next.Wake > bound)
                {
                    if (AdvanceTo(bound))
                    {
                        return false;
                    }
                    continue;
                }
                if (next.Wake > Now)
                {
                    AdvanceTo(next.Wake);
                    continue;
                }
                next.Go.Release();
                mHostTurn.Wait();
            }
        }
    }

    /// <summary>The host's driver: one lot, one household of adult sims, the objects created on
    /// the lot, the interactions run for the first sim, and the trace of what a player would see.</summary>
    public sealed class Host
    {
        private static readonly string[] sFirstNames = { "Ada", "Ben", "Cora", "Dan", "Eve", "Finn" };

        /// <summary>The game's catalog: the class of each instance name that the files create.</summary>
        private static readonly Dictionary<string, string> sInstanceClasses = new Dictionary<string, string>
        {
            { "recyclingPile", "TrashPile" },
            { "accessoryLuckyCoin", "LuckyCoin" },
            { "accessoryTicket", "TurnstileTicket" },
            { "accessoryCoopGoldenEgg", "GoldenEgg" },
            { "IceCreamConeStore", "IceCreamCone" },
            { "accessoryFTray", "FoodTray" },
            { "accessoryJuiceCup", "JuiceCup" },
            { "skewer", "ChocolateFountainSkewer" },
            { "SocialJigTwoPerson_3Unit", "SocialJigTwoPerson" },
            { "SocialJigBabyToddler", "SocialJigTwoPerson" },
            { "slowDance_jig_store", "SocialJigTwoPerson" },
            { "lineDance_jig_store", "SocialJigOnePerson" },
            { "socialJigTwoPerson_1_68unit", "SocialJigTwoPerson" },
            { "socialJigTwoPerson", "SocialJigTwoPerson" },
            { "UrnstoneHuman", "Urnstone" },
            { "BassGuitarJig", "SocialJigOnePerson" },
            { "CarSedan", "CarOwnable" },
            { "CarHatchback", "CarOwnable" },
            { "CarPickup2door", "CarOwnable" },
            { "CarSports", "CarOwnable" },
            { "CarExpensive1", "CarOwnable" },
            { "CarExpensive2", "CarOwnable" },
            { "CarUsed2", "CarOwnable" },
            { "CarUsed1", "CarOwnable" },
        };
        private static Host sCurrent;
        private readonly Scheduler mScheduler = new Scheduler();
        private readonly Random mRandom;
        private readonly Dictionary<InteractionInstance, bool> mResults = new Dictionary<InteractionInstance, bool>();
        private readonly Dictionary<InteractionInstance, InteractionInstanceParameters> mParameters = new Dictionary<InteractionInstance, InteractionInstanceParameters>();
        public readonly List<string> Trace = new List<string>();
        public readonly Lot Lot = new Lot();
        /// <summary>The world's lots beside the host's own: community lots that a player may go to.</summary>
        private readonly List<Lot> mOtherLots = new List<Lot>();
        public readonly Household Household = new Household();
        public int CapMinutes = 60;
        /// <summary>The point of the ground that the player clicks for a terrain interaction.</summary>
        public Vector3 ClickPoint;
        /// <summary>Whether the player has testing cheats on: the objects offer their debug lists.</summary>
        public bool Debug;
        public int BoundMinutes = 1440;

        public Host() : this(2, 1000, 0) { }

        public Host(int sims, int funds, int seed)
        {
            sCurrent = this;
            mRandom = new Random(seed);
            // A new world: no object of an earlier one listens for its events.
            Sims3.Gameplay.EventSystem.EventTracker.RemoveAllListeners();
            LoadPluginData();
            Household.Name = "Lane";
            Household.FamilyFunds = funds;
            Household.ActiveHousehold = Household;
            Lot.Household = Household;
            for (int i = 0; i < sims; i++)
            {
                AddSim(CASAgeGenderFlags.Adult);
            }
            PlumbBob.SelectedActor = Household.Sims.Count > 0 ? Actor : null;
        }

        /// <summary>Reads the game's recipes, then the plug-in's skill and buff data, as the game
        /// does when it loads them.</summary>
        private static void LoadPluginData()
        {
            if (!Sims3.Gameplay.Objects.FoodObjects.Recipe.NameToRecipeHash.ContainsKey("Pancakes"))
            {
                Sims3.Gameplay.Objects.FoodObjects.Recipe.LoadRecipeData(Sims3.SimIFace.XmlDbData.ReadData("RecipeMasterList"), false);
            }
            Assembly plugin = Assembly.Load("StoreObjects");
            XmlDocument data = new XmlDocument();
            data.Load(plugin.GetManifestResourceStream("StoreData.xml"));
            foreach (XmlElement skill in data.SelectNodes("/StoreData/Skill"))
            {
                SkillManager.Register((SkillNames)ulong.Parse(skill.GetAttribute("Id")), plugin.GetType(skill.GetAttribute("Class"), true));
            }
            foreach (XmlElement buff in data.SelectNodes("/StoreData/Buff"))
            {
                BuffManager.Register((BuffNames)ulong.Parse(buff.GetAttribute("Id")), plugin.GetType(buff.GetAttribute("Class"), true));
            }
            foreach (XmlElement tuning in data.SelectNodes("/StoreData/Interaction"))
            {
                InteractionInstance.SetCommodityRate(tuning.GetAttribute("Name"), (CommodityKind)Enum.Parse(typeof(CommodityKind), tuning.GetAttribute("Commodity")), float.Parse(tuning.GetAttribute("Rate")));
            }
        }

        public static Scheduler Scheduler
        {
            get { return sCurrent.mScheduler; }
        }

        public static List<Lot> OtherLots
        {
            get { return sCurrent.mOtherLots; }
        }

        /// <summary>Makes the two sims a couple, as a player would play them into a romance: a
        /// crush, and liking 50.</summary>
        public void Romance(Sim a, Sim b)
        {
            Sims3.Gameplay.Socializing.Relationship relationship = a.GetRelationship(b, true);
            relationship.LTR.ForceChangeState(Sims3.Gameplay.Socializing.LongTermRelationshipTypes.Crush);
            relationship.LTR.UpdateLiking(50f);
        }

        /// <summary>Adds a community lot of the name to the world, away from the host's lot; a
        /// name of a commercial lot's kind (Park, BotanicalGarden), or of what autonomy goes there
        /// for (Gym), makes it one of that kind, and a name of a building's class
        /// (ShoppingRabbitHole) puts one on it.</summary>
        public Lot AddLot(string name)
        {
            Lot lot = new Lot { Name = name, VenueType = MetaAutonomyVenueType.Community, Position = new Vector3(100f * (mOtherLots.Count + 1), 0f, 0f) };
            foreach (CommercialLotSubType kind in Enum.GetValues(typeof(CommercialLotSubType)))
            {
                if (kind.ToString().EndsWith("_" + name))
                {
                    lot.CommercialLotSubType = kind;
                }
            }
            foreach (Lot.MetaAutonomyType kind in Enum.GetValues(typeof(Lot.MetaAutonomyType)))
            {
                if (kind.ToString().EndsWith(name))
                {
                    lot.GetMetaAutonomyType = kind;
                }
            }
            if (FindType(ClassOf(name)) != null)
            {
                // A lot named for a building (a shop) holds one, at its middle.
                GameObject building = CreateOutOfWorld(name);
                building.Position = lot.Position;
                building.LotCurrent = lot;
                lot.Objects.Add(building);
            }
            mOtherLots.Add(lot);
            return lot;
        }

        /// <summary>The lot of the host's world.</summary>
        public static Lot World
        {
            get { return sCurrent.Lot; }
        }

        public static Random Random
        {
            get { return sCurrent.mRandom; }
        }

        public static int TimeCapMinutes
        {
            get { return sCurrent.CapMinutes; }
        }

        /// <summary>The first sim, who runs the named interactions.</summary>
        public Sim Actor
        {
            get { return Household.Sims[0]; }
        }

        public static void Log(string line)
        {
            if (sCurrent != null)
            {
                sCurrent.Trace.Add(string.Format("[{0,5:0.#} min] {1}", SimClock.ConvertFromTicks(SimClock.CurrentTicks - Scheduler.Began, TimeUnit.Minutes), line));
            }
        }

        public static string Name(BuffNames buff)
        {
            return Enum.IsDefined(typeof(BuffNames), buff) ? buff.ToString() : "0x" + ((ulong)buff).ToString("X");
        }

        /// <summary>Adds a visitor: an adult of another household, with the same funds, on the lot.</summary>
        public Sim AddVisitor()
        {
            Household visitors = new Household { Name = "Visitor", FamilyFunds = Household.FamilyFunds };
            SimDescription description = new SimDescription { FirstName = "Vic", LastName = "Visitor", Age = CASAgeGenderFlags.Adult };
            visitors.SimDescriptions.Add(description);
            description.Household = visitors;
            return description.Instantiate(Vector3.OutOfWorld);
        }

        /// <summary>Adds a household member of the age (or an adult pet of the species), as a player
        /// would in making the household.</summary>
        public Sim AddSim(CASAgeGenderFlags age)
        {
            int i = Household.Sims.Count;
            CASAgeGenderFlags species = age & (CASAgeGenderFlags.Dog | CASAgeGenderFlags.Cat);
            SimDescription description = new SimDescription { FirstName = sFirstNames[i % sFirstNames.Length], LastName = Household.Name, IsFemale = i % 2 == 0, Age = species != 0 ? CASAgeGenderFlags.Adult : age };
            if (species != 0)
            {
                description.Species = species;
            }
            // A baby or toddler is the child of the household's first two sims.
            for (int parent = 0; parent < 2 && parent < i && description.ToddlerOrBelow; parent++)
            {
                Household.SimDescriptions[parent].Genealogy.AddChild(description.Genealogy);
            }
            Household.SimDescriptions.Add(description);
            description.Household = Household;
            return description.Instantiate(Vector3.OutOfWorld);
        }

        /// <summary>Creates an object by its class name as the game would: OnCreation, then
        /// OnStartup, its seating started, on the lot.</summary>
        public GameObject Create(string className)
        {
            Type type = FindType(className);
            if (type == null)
            {
                throw new ArgumentException("no object class " + className);
            }
            GameObject obj = (GameObject)Activator.CreateInstance(type, true);
            obj.LotCurrent = Lot;
            Lot.Objects.Add(obj);
            obj.OnCreation();
            obj.OnStartup();
            Sims3.Gameplay.ObjectComponents.SittableComponent sittable = obj.GetComponent<Sims3.Gameplay.ObjectComponents.SittableComponent>();
            if (sittable != null)
            {
                sittable.OnStartup();
            }
            obj.InternalOnSetLotCurrent(Lot);
            Log("created: " + className);
            IReduceBills reducer = obj as IReduceBills;
            if (reducer != null)
            {
                StyledNotification.Show(new StyledNotification.Format(reducer.TnsTextWhenPlaced(), StyledNotification.NotificationStyle.kGameMessagePositive));
                Log("bills of " + Household.Name + ": -" + BillReduction() * 100f + " %");
            }
            return obj;
        }

        /// <summary>The share that the lot's bill reducers take off the bills: each index counts
        /// at most its maximum number of contributions.</summary>
        public float BillReduction()
        {
            float reduction = 0f;
            Dictionary<int, int> contributions = new Dictionary<int, int>();
            foreach (GameObject obj in Lot.Objects)
            {
                IReduceBills reducer = obj as IReduceBills;
                if (reducer == null)
                {
                    continue;
                }
                int count;
                contributions.TryGetValue(reducer.ReductionArrayIndex(), out count);
                if (count < reducer.MaxNumberContributions())
                {
                    contributions[reducer.ReductionArrayIndex()] = count + 1;
                    reduction += reducer.PercentageReduction();
                }
            }
            return reduction;
        }

        /// <summary>Puts another object on the lot: one of the classes by that name, else a plain
        /// object of that instance name.</summary>
        public GameObject Place(string name)
        {
            GameObject obj = CreateOutOfWorld(name);
            obj.LotCurrent = Lot;
            Lot.Objects.Add(obj);
            return obj;
        }

        /// <summary>Sets dining chairs into the table's first seat slots, as a player pulls chairs up
        /// to it: the seats that its model has, as its code names them (kPlayerSlots), else
        /// ContainmentSlot_0 to 3.</summary>
        public void AddChairs(GameObject table, int count)
        {
            FieldInfo field = table.GetType().GetField("kPlayerSlots", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            Slot[] seats = field != null && field.FieldType == typeof(Slot[]) ? (Slot[])field.GetValue(null)
                : new Slot[] { Slot.ContainmentSlot_0, Slot.ContainmentSlot_1, Slot.ContainmentSlot_2, Slot.ContainmentSlot_3 };
            for (int i = 0; i < count && i < seats.Length; i++)
            {
                Place("ChairDining").ParentToSlot(table, seats[i]);
            }
        }

        /// <summary>Gives the sim a job whose office is a rabbit hole on a community lot of its
        /// own, the working day from 9.</summary>
        public Sims3.Gameplay.Careers.Career GiveJob(Sim sim)
        {
            Lot office = AddLot("Office");
            Sims3.Gameplay.Abstracts.RabbitHole hole = new Sims3.Gameplay.Abstracts.RabbitHole { ObjectInstanceName = "Office" };
            hole.Position = office.Position;
            hole.LotCurrent = office;
            office.Objects.Add(hole);
            Sims3.Gameplay.Careers.Career job = new Sims3.Gameplay.Careers.Career { Name = "Job", OfficeLocation = hole };
            sim.CareerManager.Occupation = job;
            return job;
        }

        /// <summary>Throws a party on the lot, that the lot's sims are at.</summary>
        public Sims3.Gameplay.Situations.Party ThrowParty()
        {
            Sims3.Gameplay.Situations.Party party = new Sims3.Gameplay.Situations.Party { Lot = Lot };
            foreach (Sim sim in Lot.GetSims())
            {
                sim.Autonomy.SituationComponent.Situations.Add(party);
            }
            Log("party on " + Lot.Name);
            return party;
        }

        /// <summary>Sets a dining table on the lot for a meal: a chair at it, an object of the name
        /// (a restaurant's menu) in the food slot before the chair, and the first sim seated in it.</summary>
        public GameObject SetTable(string name)
        {
            GameObject table = Place("TableDining");
            AddChairs(table, 1);
            GameObject item = Place(name);
            item.ParentToSlot(table, Slot.FoodSlot_0);
            Seat(table);
            return item;
        }

        /// <summary>Seats the lot's sims, in order, in the chairs in the object's slots, as the game
        /// seats a sim before an interaction that it plays sitting at the object.</summary>
        public void Seat(GameObject table)
        {
            List<Sim> sims = Lot.GetSims();
            int i = 0;
            foreach (Slot slot in table.GetContainmentSlots())
            {
                GameObject chair = table.GetContainedObject(slot) as Sims3.Gameplay.Objects.Seating.ChairDining;
                if (chair != null && i < sims.Count)
                {
                    Sims3.Gameplay.InteractionsShared.Sit.Singleton.CreateInstance(chair, sims[i++], new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true).RunInteraction();
                }
            }
        }

        /// <summary>The sim that an option's "@N" names, the lot's Nth from 1, where the option's
        /// parts reach the index; else the first sim.</summary>
        public Sim SimAt(string[] parts, int index)
        {
            return parts.Length > index ? Lot.GetSims()[int.Parse(parts[index]) - 1] : Actor;
        }

        /// <summary>Puts an item into the first sim's inventory (NAME@N: the Nth sim's; homework
        /// is that sim's own): one of the classes by that name,
        /// else a plain object whose instance name is that name. A baby or toddler of the lot
        /// named so is taken in the arms of the first sim who holds no child instead.</summary>
        public GameObject Carry(string name)
        {
            string[] parts = name.Split('@');
            name = parts[0];
            Sim owner = SimAt(parts, 1);
            Sim child = Lot.GetSims().Find(delegate(Sim s) { return s.FirstName == name && s.SimDescription.ToddlerOrBelow; });
            if (child != null)
            {
                Household.Sims.Find(delegate(Sim s) { return s.CarryingChildPosture == null; }).Posture = new CarryingChildPosture { Child = child };
                return child;
            }
            GameObject item = CreateOutOfWorld(name);
            Sims3.Gameplay.Objects.Homework homework = item as Sims3.Gameplay.Objects.Homework;
            if (homework != null)
            {
                // The school gave it to the sim whose inventory it is in.
                homework.Owner = owner.SimDescription;
            }
            owner.Inventory.TryToAdd(item);
            return item;
        }

        /// <summary>Sets the object on a surface of the class (a counter, a table) placed on the lot,
        /// as a player places it there.</summary>
        public GameObject SetOn(GameObject obj, string surfaceName)
        {
            GameObject surface = Place(surfaceName);
            obj.ParentToSlot(surface, Slot.ContainmentSlot_0);
            return surface;
        }

        /// <summary>Puts an object of the name into the object's own inventory, as a player drags it in.</summary>
        public GameObject PutInto(GameObject obj, string name)
        {
            GameObject item = CreateOutOfWorld(name);
            obj.Inventory.TryToAdd(item);
            return item;
        }

        /// <summary>The game catalog's keys of the store's objects that the files name.</summary>
        private static readonly Dictionary<string, ResourceKey> sCatalogKeys = new Dictionary<string, ResourceKey>
        {
            { "PvZSun", new ResourceKey(0xf5888, 0x319e4f1d, 0x1000000) },
        };

        /// <summary>The object's catalog key: the store's own, else one made of its instance name.</summary>
        public static ResourceKey CatalogKey(GameObject obj)
        {
            ResourceKey key;
            return sCatalogKeys.TryGetValue(obj.GetType().Name, out key) ? key : new ResourceKey(ResourceUtils.HashString64(obj.ObjectInstanceName ?? obj.GetType().Name), 0x319e4f1d, 0);
        }

        /// <summary>A prop of the name: an object where the name is one of the classes, else none.</summary>
        public static GameObject CreateProp(string name)
        {
            return FindType(ClassOf(name)) != null ? CreateOutOfWorld(name) : null;
        }

        /// <summary>The class that the catalog makes for an instance name: its own, else the name.</summary>
        private static string ClassOf(string name)
        {
            string className;
            return sInstanceClasses.TryGetValue(name, out className) ? className : name;
        }

        /// <summary>An object made off the lot: the ingredient of that key, a jar of the insect or
        /// a stone of the kind of that name, a sculpture of a name that begins Sculpture, or one of
        /// the classes by that name, else a plain object of that instance name.</summary>
        public static GameObject CreateOutOfWorld(string name)
        {
            string className = ClassOf(name);
            Sims3.Gameplay.Objects.FoodObjects.IngredientData ingredient;
            if (Sims3.Gameplay.Objects.FoodObjects.IngredientData.NameToDataMap.TryGetValue(name, out ingredient))
            {
                return Sims3.Gameplay.Objects.FoodObjects.Ingredient.Create(ingredient);
            }
            if (Enum.IsDefined(typeof(Sims3.Gameplay.Objects.Insect.InsectType), name))
            {
                return Sims3.Gameplay.Objects.Insect.Terrarium.Create((Sims3.Gameplay.Objects.Insect.InsectType)Enum.Parse(typeof(Sims3.Gameplay.Objects.Insect.InsectType), name));
            }
            if (Enum.IsDefined(typeof(RockGemMetal), name))
            {
                return RockGemMetalBase.Make(name, true);
            }
            if (name.StartsWith("Sculpture"))
            {
                // A sculpture, as the game's are: an object with its component, worth 100.
                GameObject sculpture = new GameObject { ObjectInstanceName = name, Value = 100 };
                sculpture.AddComponent<Sims3.Gameplay.ObjectComponents.SculptureComponent>();
                return sculpture;
            }
            if (FindType(className) == null)
            {
                return new GameObject { ObjectInstanceName = name };
            }
            GameObject obj = sCurrent.Create(className);
            sCurrent.Lot.Objects.Remove(obj);
            obj.LotCurrent = null;
            if (className != name)
            {
                obj.ObjectInstanceName = name;
            }
            return obj;
        }

        private static Type FindType(string className)
        {
            foreach (Assembly assembly in new Assembly[] { Assembly.Load("StoreObjects"), typeof(GameObject).Assembly })
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.Name == className && typeof(GameObject).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        return type;
                    }
                }
            }
            return null;
        }

        /// <summary>The class name by which the host names an interaction (the class that holds
        /// its definition, or for a game's generic definition the interaction that it makes), and
        /// its Class.Definition form.</summary>
        private static string[] Names(InteractionObjectPair iop)
        {
            Type type = iop.InteractionDefinition.GetType();
            Type owner = type.DeclaringType ?? type;
            for (Type t = type; owner.IsGenericType && t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(InteractionDefinition<,,>))
                {
                    owner = t.GetGenericArguments()[2];
                }
            }
            return new string[] { owner.Name, owner.Name + "." + type.Name };
        }

        /// <summary>The menu entries that the object's interactions offer the first sim.</summary>
        private List<InteractionObjectPair> Entries(GameObject obj, List<InteractionObjectPair> interactions)
        {
            List<InteractionObjectPair> entries = new List<InteractionObjectPair>();
            if (Debug && interactions == obj.Interactions)
            {
                interactions = new List<InteractionObjectPair>(interactions);
                interactions.AddRange(obj.DebugInteractions());
            }
            foreach (InteractionObjectPair iop in interactions)
            {
                iop.InteractionDefinition.AddInteractions(iop, Actor, entries);
            }
            return entries;
        }

        private string NameOf(InteractionObjectPair iop)
        {
            InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, Actor, false);
            return iop.InteractionDefinition.GetInteractionName(ref parameters);
        }

        /// <summary>Whether the entry's menu path and name hold the pieces, in order: each piece
        /// within one step, after that step's key; as a whole word there, where whole is set.</summary>
        private bool Holds(InteractionObjectPair iop, string[] pieces, bool whole)
        {
            List<string> steps = new List<string>(iop.InteractionDefinition.GetPath(Actor.IsFemale));
            steps.Add(NameOf(iop));
            int step = 0;
            foreach (string piece in pieces)
            {
                string pattern = whole ? @"(?<!\w)" + Regex.Escape(piece) + @"(?!\w)" : Regex.Escape(piece);
                while (step < steps.Count && !Regex.IsMatch(steps[step].Substring(steps[step].LastIndexOf(':') + 1), pattern))
                {
                    step++;
                }
                if (step++ >= steps.Count)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Each interaction of the object: its class name, its name as the object gives
        /// it, and whether its Test passes for the first sim.</summary>
        public List<string> Listing(GameObject obj)
        {
            List<string> lines = new List<string>();
            foreach (InteractionObjectPair iop in Entries(obj, obj.InInventory ? obj.InventoryInteractions : obj.Interactions))
            {
                GreyedOutTooltipCallback tooltip = null;
                InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, Actor, false);
                bool passes = iop.InteractionDefinition.Test(ref parameters, ref tooltip) == InteractionTestResult.Pass;
                lines.Add(Names(iop)[0] + ": " + string.Concat(Array.ConvertAll(iop.InteractionDefinition.GetPath(Actor.IsFemale), delegate(string p) { return p + " > "; })) + NameOf(iop) + (passes ? " [test passes]" : " [test fails" + (tooltip != null ? ": " + tooltip() : "") + "]"));
            }
            return lines;
        }

        /// <summary>Runs the named interaction of the object for the first sim, as a player who
        /// picks it would, until the sims have no more work; returns whether it succeeded.</summary>
        public bool Run(GameObject obj, string interaction)
        {
            return Run(obj, interaction, Actor);
        }

        /// <summary>Runs the named interaction for the sim, as Run does for the first sim.</summary>
        public bool Run(GameObject obj, string interaction, Sim sim)
        {
            if (mRunning)
            {
                return Queue(obj, interaction, sim) != null;
            }
            mRunning = true;
            try
            {
                return RunQueued(obj, interaction, sim);
            }
            finally
            {
                mRunning = false;
            }
        }

        private bool mRunning;

        private bool RunQueued(GameObject obj, string interaction, Sim sim)
        {
            Dictionary<string, string> before = State(obj);
            InteractionInstance instance = Queue(obj, interaction, sim);
            RunAll();
            LogChanges(obj, before);
            bool result;
            return instance != null && mResults.TryGetValue(instance, out result) && result;
        }

        /// <summary>Runs one item of the host's list: wait=MINUTES lets the clock run on, pass@N
        /// routes the Nth sim of the lot through the door, and Name@N selects the Nth sim (the
        /// first without @N) and runs the interaction for it; self:Name runs an interaction that the sim itself offers;
        /// Name~MINUTES picks it that many minutes into the next item. A sim that is gone is said
        /// so on one line.</summary>
        public void RunItem(GameObject obj, string item)
        {
            int tilde = item.IndexOf('~');
            if (tilde > 0)
            {
                // Picked that many minutes into what runs next, as a player would pick it then.
                string later = item.Substring(0, tilde);
                mScheduler.AddAlarm(SimClock.ConvertToTicks(float.Parse(item.Substring(tilde + 1)), TimeUnit.Minutes), 0, delegate { RunItem(obj, later); }, "pick");
                return;
            }
            string[] parts = item.Split('@');
            if (parts[0].StartsWith("wait="))
            {
                Wait(obj, int.Parse(parts[0].Substring(5)));
                return;
            }
            int index = parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0;
            IList<Sim> sims = Lot.GetSims();
            if (index >= sims.Count)
            {
                Log("no sim " + (index + 1) + " on the lot for " + item);
            }
            else if (parts[0] == "pass")
            {
                ((Door)obj).RouteThrough(sims[index]);
            }
            else if (parts[0].StartsWith("self:"))
            {
                Run(sims[index], parts[0].Substring(5), sims[index]);
            }
            else
            {
                // A player directs a sim by selecting it first.
                PlumbBob.SelectedActor = sims[index];
                Run(obj, parts[0], sims[index]);
            }
        }

        /// <summary>Lets the clock run on for the minutes, the tasks running and the alarms firing,
        /// and traces what changed on the object.</summary>
        public void Wait(GameObject obj, int minutes)
        {
            Dictionary<string, string> before = State(obj);
            Log("waiting " + minutes + " sim-minutes");
            mScheduler.RunUntilIdle(mScheduler.Now + SimClock.ConvertToTicks(minutes, TimeUnit.Minutes), true);
            LogChanges(obj, before);
        }

        private static void LogChanges(GameObject obj, Dictionary<string, string> before)
        {
            foreach (KeyValuePair<string, string> field in State(obj))
            {
                string old;
                if (before.TryGetValue(field.Key, out old) && old != field.Value)
                {
                    Log("changed: " + obj + "." + field.Key + " " + old + " -> " + field.Value);
                }
            }
        }

        /// <summary>Runs the tasks until the sims have no more work, or to the bound on simulated time.</summary>
        public void RunAll()
        {
            if (!mScheduler.RunUntilIdle(mScheduler.Now + SimClock.ConvertToTicks(BoundMinutes, TimeUnit.Minutes)))
            {
                Log("stopped at the bound of " + BoundMinutes + " sim-minutes");
            }
        }

        /// <summary>Queues the named interaction of the object on the sim, as a player who picks it
        /// would; its Test runs as it is picked, and again when it reaches the head of the queue. An
        /// object in an inventory offers its inventory interactions; an interaction that only the
        /// inventory offers puts the object into the sim's inventory first, and a world one of an
        /// object that a sim carries puts it down on the lot first. An interaction is named by
        /// its class name or Class.Definition; "Name:Piece:Piece" picks, among its menu entries, the
        /// first whose menu path and name hold the pieces in order.</summary>
        public InteractionInstance Queue(GameObject obj, string interaction, Sim sim)
        {
            // Name=ANSWER: the picker's row whose item is the answer, rather than the first.
            int equals = interaction.IndexOf('=');
            string answer = equals < 0 ? null : interaction.Substring(equals + 1);
            interaction = equals < 0 ? interaction : interaction.Substring(0, equals);
            int colon = interaction.IndexOf(':');
            string className = colon < 0 ? interaction : interaction.Substring(0, colon);
            string[] pieces = colon < 0 ? new string[0] : interaction.Substring(colon + 1).Split(':');
            // An entry that holds each piece as a whole word comes first: "100" is the stake (100), not (10000).
            Converter<List<InteractionObjectPair>, InteractionObjectPair> named = delegate(List<InteractionObjectPair> entries)
            {
                entries = entries.FindAll(delegate(InteractionObjectPair p) { return Array.IndexOf(Names(p), className) >= 0; });
                return entries.Find(delegate(InteractionObjectPair p) { return Holds(p, pieces, true); })
                    ?? entries.Find(delegate(InteractionObjectPair p) { return Holds(p, pieces, false); });
            };
            InteractionObjectPair iop = named(Entries(obj, obj.InInventory ? obj.InventoryInteractions : obj.Interactions));
            if (iop == null && !obj.InInventory)
            {
                iop = named(Entries(obj, obj.InventoryInteractions));
                if (iop != null)
                {
                    sim.Inventory.TryToAdd(obj);
                }
            }
            // Else one that another sim or object of the lot offers, as a player picks it there.
            foreach (GameObject other in Lot.Objects.ToArray())
            {
                iop = iop ?? (other != sim && other != obj ? named(Entries(other, other.Interactions)) : null);
            }
            // Else one of an object that a sim carries, which the player drags out onto the lot first.
            foreach (Sim carrier in Lot.GetSims())
            {
                foreach (GameObject item in carrier.Inventory.GetTopStackItems())
                {
                    InteractionObjectPair carried = iop == null ? named(Entries(item, item.Interactions)) : null;
                    if (carried != null)
                    {
                        carrier.Inventory.TryToRemove(item);
                        item.LotCurrent = Lot;
                        Lot.Objects.Add(item);
                        iop = carried;
                    }
                }
            }
            // Else one that the ground offers, picked at the point clicked.
            iop = iop ?? named(Entries(Terrain.Singleton, Terrain.Singleton.Interactions));
            if (iop == null)
            {
                Log("no interaction " + interaction + " on " + obj);
                return null;
            }
            InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, sim, false);
            if (iop.Target == Terrain.Singleton)
            {
                parameters.Hit = new GameObjectHit { mType = GameObjectHitType.Terrain, mPoint = ClickPoint };
            }
            // The game tests an entry as the player picks it, before it makes the interaction;
            // the sims given work before the pick have begun it by then.
            if (!mScheduler.Running)
            {
                mScheduler.RunAwake();
            }
            GreyedOutTooltipCallback tooltip = null;
            if (iop.InteractionDefinition.Test(ref parameters, ref tooltip) != InteractionTestResult.Pass)
            {
                Refused(iop.InteractionDefinition.GetInteractionName(ref parameters), tooltip);
                return null;
            }
            List<ObjectPicker.TabInfo> tabs;
            List<ObjectPicker.HeaderInfo> headers;
            int rows;
            iop.InteractionDefinition.PopulatePieMenuPicker(ref parameters, out tabs, out headers, out rows);
            if (tabs != null && tabs.Exists(delegate(ObjectPicker.TabInfo t) { return t.RowInfo.Count > 0; }))
            {
                List<ObjectPicker.RowInfo> answers = tabs.Find(delegate(ObjectPicker.TabInfo t) { return t.RowInfo.Count > 0; }).RowInfo;
                ObjectPicker.RowInfo row = answer == null ? answers[0] : answers.Find(delegate(ObjectPicker.RowInfo r) { return r.Item.ToString() == answer; });
                parameters.SelectedObjects = new List<object> { row == null ? null : row.Item };
            }
            InteractionInstance instance = iop.InteractionDefinition.CreateInstance(ref parameters);
            mParameters[instance] = parameters;
            if (IsImmediate(instance) && sim.InteractionQueue.Count > 0)
            {
                // The game runs an immediate interaction at once, beside what the sim is doing.
                RunOne(sim, instance);
                return instance;
            }
            sim.InteractionQueue.Add(instance);
            return instance;
        }

        /// <summary>The object's own fields of plain values, by name; other references only as
        /// set or null.</summary>
        private static Dictionary<string, string> State(GameObject obj)
        {
            Dictionary<string, string> state = new Dictionary<string, string>();
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType.IsPrimitive || field.FieldType.IsEnum || field.FieldType == typeof(string))
                    {
                        state[field.Name] = Convert.ToString(field.GetValue(obj));
                    }
                    else if (!field.FieldType.IsValueType)
                    {
                        state[field.Name] = field.GetValue(obj) == null ? "null" : "set";
                    }
                }
            }
            return state;
        }

        /// <summary>Starts the sim's task, which runs its queue, unless it runs already.</summary>
        public static void StartQueue(Sim sim)
        {
            if (!Scheduler.HasTask(sim))
            {
                Scheduler.Start(delegate { sCurrent.RunQueue(sim); }, sim);
            }
        }

        private static bool IsImmediate(InteractionInstance instance)
        {
            return instance is IImmediateInteraction;
        }

        /// <summary>Runs the sim's queue; as it empties, the sim's posture may give it its next
        /// interaction, as the game asks it.</summary>
        private void RunQueue(Sim sim)
        {
            do
            {
                while (sim.InteractionQueue.Count > 0)
                {
                    RunOne(sim, sim.InteractionQueue.GetCurrentInteraction());
                }
                sim.Posture.OnInteractionQueueEmpty();
            }
            while (sim.InteractionQueue.Count > 0);
        }

        /// <summary>Traces a refusal, with the tooltip that greys the entry out, if any.</summary>
        private static void Refused(string name, GreyedOutTooltipCallback tooltip)
        {
            Log("refused: " + name + (tooltip != null ? " (" + tooltip() + ")" : ""));
        }

        /// <summary>Tests and runs one interaction of the sim, and takes it off its queue.</summary>
        private void RunOne(Sim sim, InteractionInstance instance)
        {
            string name = instance.GetInteractionName();
            InteractionInstanceParameters parameters;
            GreyedOutTooltipCallback tooltip = null;
            if (mParameters.TryGetValue(instance, out parameters) ? instance.InteractionDefinition.Test(ref parameters, ref tooltip) != InteractionTestResult.Pass : !instance.Test())
            {
                Refused(name, tooltip);
                sim.InteractionQueue.InteractionList.Remove(instance);
                return;
            }
            Log("started: " + name + " (" + sim.FullName + ")");
            bool result = false;
            try
            {
                result = instance.RunInteraction();
            }
            finally
            {
                mResults[instance] = result;
                sim.InteractionQueue.InteractionList.Remove(instance);
                sim.InteractionQueue.OnQueueChanged();
                Log("ended: " + name + (result ? " (succeeded)" : " (failed)"));
                // The game ends an interaction's linked one with it, unless that one is under way
                // with stages of its own to finish (a timed game of two sims).
                InteractionInstance linked = instance.LinkedInteractionInstance;
                if (linked != null && linked.InstanceActor.CurrentInteraction == linked && (linked.Stages == null || linked.StagesComplete))
                {
                    linked.InstanceActor.AddExitReason(ExitReason.Finished);
                }
            }
        }
    }
}
