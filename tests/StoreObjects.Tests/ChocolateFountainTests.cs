/*
 * Checks the chocolate fountain's filling, spoiling, drinking, cleaning and FrankenSim talk. Every
 * test that builds through Fountain uses seed 2 and a fountain set on a dining table. Buffs are
 * checked as raw text in the host record, and the two constants hold the start of those lines,
 * with or without the sim's name. A fresh fountain holds no chocolate, so most tests run
 * ChangeChocolate first, and the spoiling tests then wait 1330 minutes.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class ChocolateFountainTests : HostTest
    {
        private const string ChocolateBliss = "buff added: 0x9A7F5F1919DF0012 on Ada Lane";
        private const string Tasteless = "buff added: 0x36DC01449EB04630";

        private static Host Fountain(out GameObject fountain)
        {
            Host host = new Host(2, 1000, 2);
            fountain = host.Create("ChocolateFountain");
            // SetOn puts the fountain on a TableDining object, the surface every fountain test
            // here starts from.
            host.SetOn(fountain, "TableDining");
            return host;
        }

        [Fact]
        public void AFillGivesTenServingsAndTheFillerHasSome()
        {
            GameObject fountain;
            Host host = Fountain(out fountain);
            float fun = host.Actor.Motives.GetValue(CommodityKind.Fun);
            // HaveSome is refused while the flavour is still None.
            Assert.False(host.Run(fountain, "HaveSome"));
            Assert.True(host.Run(fountain, "ChangeChocolate"));
            Assert.True(Has(host, "changed: ChocolateFountain.mCurrentFlavor None -> MilkChocolate"));
            // After one fill the servings go from 0 to 9, one below the ten the test name gives a
            // fill, with the ChocolateBliss buff on the filler.
            Assert.True(Has(host, "changed: ChocolateFountain.mServings 0 -> 9"));
            Assert.True(Has(host, ChocolateBliss));
            Assert.True(host.Actor.Motives.GetValue(CommodityKind.Fun) > fun);
        }

        [Fact]
        public void AFountainLeftADaySpoilsItsChocolate()
        {
            GameObject fountain;
            Host host = Fountain(out fountain);
            host.Run(fountain, "ChangeChocolate");
            // Waiting 1330 minutes after filling turns the material from Milk to Spoiled. HaveSome
            // is still allowed afterwards but gives the Tasteless buff.
            host.Wait(fountain, 1330);
            Assert.True(Has(host, "changed: ChocolateFountain.Material Milk -> Spoiled"));
            Assert.True(host.Run(fountain, "HaveSome"));
            Assert.True(Has(host, Tasteless + " on Ada Lane"));
        }

        [Fact]
        public void DrinkingUsesNoServingAndPutsOnlookersOff()
        {
            GameObject fountain;
            Host host = Fountain(out fountain);
            host.Run(fountain, "ChangeChocolate");
            // Drinking gives Ada its own buff and gives the onlooker Ben Tasteless, and no 9-to-8
            // servings change may be logged.
            Assert.True(host.Run(fountain, "DrinkFrom"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0011 on Ada Lane"));
            Assert.True(Has(host, Tasteless + " on Ben Lane"));
            Assert.False(Has(host, "mServings 9 -> 8"));
        }

        [Fact]
        public void ASpoiledFountainIsCleanedOutAndItsTrashTakenToACan()
        {
            GameObject fountain;
            Host host = Fountain(out fountain);
            host.Place("TrashCan");
            // CleanOut is refused on a fresh fountain and allowed once it has spoiled. The trash
            // can is placed beforehand so the trash has somewhere to go and the kCleanedCounter
            // event fires.
            Assert.False(host.Run(fountain, "CleanOut"));
            host.Run(fountain, "ChangeChocolate");
            host.Wait(fountain, 1330);
            Assert.True(host.Run(fountain, "CleanOut"));
            Assert.True(Has(host, "ChocolateFountain cleaned"));
            Assert.True(Has(host, "Ada Lane put the trash in a can"));
            Assert.True(Has(host, "event: kCleanedCounter (Ada Lane, ChocolateFountain)"));
        }

        [Fact]
        public void AFrankenSimTalksToTheFountain()
        {
            GameObject fountain;
            Host host = Fountain(out fountain);
            // FrankenSimConverse is refused until the Frankenstein occult type is added, after
            // which it raises SocialRelation.
            Assert.False(host.Run(fountain, "FrankenSimConverse"));
            host.Actor.OccultManager.AddOccultType(Sims3.UI.Hud.OccultTypes.Frankenstein);
            float relation = host.Actor.Motives.GetValue(CommodityKind.SocialRelation);
            host.Run(fountain, "FrankenSimConverse");
            Assert.True(host.Actor.Motives.GetValue(CommodityKind.SocialRelation) > relation);
        }

        [Fact]
        public void ASkewerOffersNothing()
        {
            Host host = new Host(1, 1000, 0);
            // The skewer's InteractionProxy is refused under the "Never Displayed" name.
            Assert.False(host.Run(host.Create("ChocolateFountainSkewer"), "InteractionProxy"));
            Assert.True(Has(host, "refused: Never Displayed: InteractionProxy"));
        }
    }
}
