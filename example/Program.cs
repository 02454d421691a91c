// The host: makes one lot and a household, creates an object by its class name as the game
// would, then lists its interactions or runs the named ones for the first sim and prints the trace.
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using StandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: <ObjectClass> [<Interaction> ...] [--sims N] [--funds N] [--seed N] [--trait NAME] [--buff NAME] [--occult TYPE@N] [--skill NAME=LEVEL[@N]] [--with AGE] [--place CLASS[:SURFACE]] [--carry NAME] [--into NAME] [--on CLASS] [--second INTERACTION] [--cap MINUTES] [--venue TYPE] [--debug] [--chairs N] [--seated] [--music] [--romance] [--lot NAME] [--table NAME] [--job] [--magician] [--party] [--motive KIND=VALUE] [--at X,Z]; wait=MINUTES and pass@N among the interactions");
            return 2;
        }
        int sims = 2, funds = 1000, seed = 0;
        List<string> interactions = new List<string>();
        List<string> traits = new List<string>();
        List<string> buffs = new List<string>();
        List<string> occults = new List<string>();
        List<string> skills = new List<string>();
        List<string> ages = new List<string>();
        List<string> places = new List<string>();
        List<string> carried = new List<string>();
        List<string> seconds = new List<string>();
        List<string> into = new List<string>();
        string on = null;
        string at = null;
        int cap = 60;
        string venue = null;
        bool debug = false;
        int chairs = 0;
        bool seated = false;
        bool music = false;
        bool romance = false;
        List<string> lots = new List<string>();
        List<string> tables = new List<string>();
        bool job = false;
        bool magician = false;
        bool party = false;
        List<string> motives = new List<string>();
        // Parsing starts at index 1 because args[0] is always the object class. Each option that
        // takes a value reads the next argument through ++i, so a value-taking option given last
        // throws IndexOutOfRangeException, and a non-numeric value for a numeric option throws
        // FormatException.
        for (int i = 1; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--sims": sims = int.Parse(args[++i]); break;
                case "--funds": funds = int.Parse(args[++i]); break;
                case "--seed": seed = int.Parse(args[++i]); break;
                case "--trait": traits.Add(args[++i]); break;
                case "--buff": buffs.Add(args[++i]); break;
                case "--occult": occults.Add(args[++i]); break;
                case "--skill": skills.Add(args[++i]); break;
                case "--with": ages.Add(args[++i]); break;
                case "--place": places.Add(args[++i]); break;
                case "--carry": carried.Add(args[++i]); break;
                case "--into": into.Add(args[++i]); break;
                case "--on": on = args[++i]; break;
                case "--second": seconds.Add(args[++i]); break;
                case "--cap": cap = int.Parse(args[++i]); break;
                case "--venue": venue = args[++i]; break;
                case "--debug": debug = true; break;
                case "--chairs": chairs = int.Parse(args[++i]); break;
                case "--seated": seated = true; break;
                case "--music": music = true; break;
                case "--romance": romance = true; break;
                case "--lot": lots.Add(args[++i]); break;
                case "--table": tables.Add(args[++i]); break;
                case "--job": job = true; break;
                case "--magician": magician = true; break;
                case "--party": party = true; break;
                case "--motive": motives.Add(args[++i]); break;
                case "--at": at = args[++i]; break;
                // Any argument that matches no option is kept as an interaction name, including
                // wait=MINUTES and pass@N, and their order on the command line is kept for
                // running.
                default: interactions.Add(args[i]); break;
            }
        }
        // The host is built first because every later step works on its lot, its household or its
        // Actor.
        Host host = new Host(sims, funds, seed);
        host.CapMinutes = cap;
        if (at != null)
        {
            // For example, "--at 3.5,2" becomes ClickPoint (3.5, 0, 2), so y is always 0. A value
            // without a comma throws IndexOutOfRangeException.
            string[] xz = at.Split(',');
            host.ClickPoint = new Sims3.SimIFace.Vector3(float.Parse(xz[0]), 0f, float.Parse(xz[1]));
        }
        host.Debug = debug;
        if (venue != null)
        {
            // The venue name is matched ignoring case, and a name that is not in
            // MetaAutonomyVenueType throws ArgumentException.
            host.Lot.VenueType = (MetaAutonomyVenueType)Enum.Parse(typeof(MetaAutonomyVenueType), venue, true);
        }
        foreach (string age in ages)
        {
            // Only the exact, case-sensitive "visitor" adds a visitor. Any other value is parsed
            // as a CASAgeGenderFlags name, ignoring case.
            if (age == "visitor")
            {
                host.AddVisitor();
            }
            else
            {
                host.AddSim((CASAgeGenderFlags)Enum.Parse(typeof(CASAgeGenderFlags), age, true));
            }
        }
        if (romance)
        {
            // Household.Sims[1] must exist here, or the indexer throws.
            host.Romance(host.Actor, host.Household.Sims[1]);
        }
        foreach (string lot in lots)
        {
            host.AddLot(lot);
        }
        if (job)
        {
            host.GiveJob(host.Actor);
        }
        foreach (string motive in motives)
        {
            // "KIND=VALUE" splits on '=', so "KIND=50" sets the kind to 50f. The kind name is
            // case-sensitive because Enum.Parse is called without ignoreCase.
            string[] parts = motive.Split('=');
            host.Actor.Motives.SetValue((CommodityKind)Enum.Parse(typeof(CommodityKind), parts[0]), float.Parse(parts[1]));
        }
        foreach (string trait in traits)
        {
            // Traits go only to the Actor. Buffs, occults and skills can pick a sim with @N.
            host.Actor.TraitManager.AddElement((TraitNames)Enum.Parse(typeof(TraitNames), trait));
        }
        foreach (string buff in buffs)
        {
            // The text after '@', when present, lands at parts[1], and SimAt is told to look at
            // that index.
            string[] parts = buff.Split('@');
            Sim sim = host.SimAt(parts, 1);
            sim.BuffManager.AddElement((BuffNames)Enum.Parse(typeof(BuffNames), parts[0]), Origin.None);
        }
        foreach (string occult in occults)
        {
            string[] parts = occult.Split('@');
            Sim sim = host.SimAt(parts, 1);
            sim.OccultManager.AddOccultType((Sims3.UI.Hud.OccultTypes)Enum.Parse(typeof(Sims3.UI.Hud.OccultTypes), parts[0]));
        }
        foreach (string skill in skills)
        {
            // The value is split on both '=' and '@', so "Athletic=5@1" gives ["Athletic", "5",
            // "1"] and the sim index sits at position 2.
            string[] parts = skill.Split('=', '@');
            Sim sim = host.SimAt(parts, 2);
            Skill element = sim.SkillManager.AddElement((SkillNames)Enum.Parse(typeof(SkillNames), parts[0]));
            element.SkillLevel = int.Parse(parts[1]);
            // Points are set from the level so that the two agree. For example, level 5 gives 5 ×
            // kPointsPerLevel points.
            element.SkillPoints = element.SkillLevel * Skill.kPointsPerLevel;
        }
        foreach (string place in places)
        {
            // NAME:CLASS sets the placed object on a surface of the class, as --on the created one.
            string[] parts = place.Split(':');
            GameObject placed = host.Place(parts[0]);
            if (parts.Length > 1)
            {
                host.SetOn(placed, parts[1]);
            }
        }
        foreach (string item in carried)
        {
            host.Carry(item);
        }
        // The stereo is placed and switched to dance music before the main object exists.
        if (music)
        {
            ((Sims3.Gameplay.Objects.Electronics.Stereo)host.Place("Stereo")).SwitchMusicToDance(null, null);
        }
        // The main object is created only after the sims and the surroundings are set up. Every
        // step from here on needs obj.
        GameObject obj = host.Create(args[0]);
        // AddChairs is called even when --chairs was not given, with 0.
        host.AddChairs(obj, chairs);
        if (seated)
        {
            host.Seat(obj);
        }
        foreach (string item in tables)
        {
            host.SetTable(item);
        }
        if (on != null)
        {
            host.SetOn(obj, on);
        }
        if (party)
        {
            host.ThrowParty();
        }
        if (magician)
        {
            // The as cast leaves StagePerformingOn null when obj's Parent is not a ShowStage. This
            // runs after the --on step, which may have set that Parent.
            host.Actor.CareerManager.Occupation = new Sims3.Gameplay.ActiveCareer.ActiveCareers.MagicianCareer { StagePerformingOn = obj.Parent as Sims3.Gameplay.ActiveCareer.ActiveCareerObjects.ShowStage };
        }
        foreach (string item in into)
        {
            host.PutInto(obj, item);
        }
        foreach (string interaction in seconds)
        {
            // Each --second interaction is queued on obj for the household's second sim, so
            // Household.Sims[1] must exist.
            host.Queue(obj, interaction, host.Household.Sims[1]);
        }
        // When no interactions are named, the listing is printed and the program exits with 0,
        // without running anything or printing the trace.
        if (interactions.Count == 0)
        {
            foreach (string line in host.Listing(obj))
            {
                Console.WriteLine(line);
            }
            return 0;
        }
        foreach (string interaction in interactions)
        {
            // The interactions run in command-line order, and the trace is printed once, after all
            // of them have run.
            host.RunItem(obj, interaction);
        }
        foreach (string line in host.Trace)
        {
            Console.WriteLine(line);
        }
        return 0;
    }
}
