// Part of the game stand-in: the game's own objects that the files look for or make (cars,
// mirrors, dressers, computers, phones). The mirror's and the dresser's own interactions run plainly.
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using StandIn;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class CarOwnable : GameObject
    {
    }
}

namespace Sims3.Gameplay.Objects.Decorations
{
    public class Mirror : GameObject
    {
        public override void OnStartup()
        {
            AddInteraction(CheckSelfOutInMirror.Singleton);
        }

        public sealed class CheckSelfOutInMirror : Interaction<Sim, Mirror>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Mirror, CheckSelfOutInMirror>
            {
            }

            protected override bool Run()
            {
                return Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0);
            }
        }
    }
}

namespace Sims3.Gameplay.Objects.ShelvesStorage
{
    public class Dresser : GameObject
    {
        public override void OnStartup()
        {
            AddInteraction(ChangeClothes.Singleton);
        }

        /// <summary>Changes into the outfit of the selected key, or else another outfit.</summary>
        public sealed class ChangeClothes : Interaction<Sim, Dresser>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Dresser, ChangeClothes>
            {
            }

            protected override bool Run()
            {
                object key = SelectedObjects != null && SelectedObjects.Count > 0 ? SelectedObjects[0] : null;
                Actor.SwitchToOutfitWithoutSpin(key is OutfitCategories ? (OutfitCategories)key : Actor.ChooseRandomOutfitCategoryOtherThanCurrent(OutfitCategories.Everyday));
                return true;
            }
        }
    }
}

namespace Sims3.Gameplay.Objects.Electronics
{
    public class Computer : GameObject
    {
        public static int RandomComputerSeed = 0;
    }

    public abstract class PhoneCall
    {
        public enum AnswerType
        {
            DoubleClick,
            Ignore,
        }

        public virtual AnswerType GetAnswerType() { return AnswerType.DoubleClick; }

        protected internal virtual void OnAnswered() { }

        protected internal virtual void OnMissed() { }
    }

    public abstract class SimPhoneCall : PhoneCall
    {
        protected SimPhoneCall() { }

        protected SimPhoneCall(Sim target) { Target = target; }

        public Sim Target { get; private set; }
    }

    /// <summary>Calls to the household's phone: the host's player answers each one.</summary>
    public static class PhoneService
    {
        public static void PlaceCall(PhoneCall call, float timeoutMinutes)
        {
            Host.Log("phone call answered");
            call.OnAnswered();
        }
    }
}

namespace Sims3.Gameplay.Objects
{
    using System.Collections.Generic;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.SimIFace;
    using Sims3.UI;

    public enum Quality
    {
        Any,
        Normal,
        Nice,
    }

    /// <summary>A store's buy dialog: the host's player buys one of the first item offered, paying
    /// its price with the store's markup and the sale taken off, when the funds cover it.</summary>
    public static class ShoppingRabbitHole
    {
        public delegate void FinishedCallback(Sim customer, bool boughtItemForFamilyInventory);

        public delegate List<ISellableUIItem> SellableCallback(Sim customer);

        public static void StartShopping(Sim customer, Dictionary<string, List<StoreItem>> items, float percentModifier, int salePercent, int a, object b, Inventory destination, object c, FinishedCallback finished, SellableCallback sellables, bool d)
        {
            foreach (List<StoreItem> tab in items.Values)
            {
                if (tab.Count == 0)
                {
                    continue;
                }
                StoreItem item = tab[0];
                int price = (int)System.Math.Round(item.Price * (1f + percentModifier / 100f) * (1f - salePercent / 100f));
                if (customer.FamilyFunds < price)
                {
                    Host.Log("shop: " + customer.FullName + " cannot afford " + item.Name + " (" + price + ")");
                    break;
                }
                customer.ModifyFunds(-price);
                Simulator.ObjectInitParameters init = new Simulator.ObjectInitParameters();
                destination.TryToAdd(GameObject.Find(item.CreateObject(item.CustomData, ref init, Quality.Normal)));
                break;
            }
            finished(customer, false);
        }
    }
}

namespace Sims3.Gameplay.RealEstate
{
    using System.Collections.Generic;
    using Sims3.Gameplay.Core;

    public class PropertyOwner
    {
        public Household OwningHousehold;
    }

    public class PropertyData
    {
        public ulong LotId;
        public PropertyOwner Owner;
    }

    /// <summary>The properties that households own: the host's households own none.</summary>
    public static class RealEstateManager
    {
        public static List<PropertyData> AllPropertiesFromAllHouseholds() { return new List<PropertyData>(); }
    }
}
