/*
 * Sells colored turnstile tickets through the game's shopping UI and defines the ticket object
 * those sales produce. BuyTurnstileTicket routes the Sim to a seat slot on the machine, plays the
 * buy clip and calls ShowShoppingDialog, which builds a four-item catalog with ItemDictionary and
 * hands it to ShoppingRabbitHole together with the purchase and sell-list callbacks. When the
 * shopping system creates a bought ticket through CreateTicketCallback, the machine records a flag
 * and the ticket's color. After a short sleep, Run reads that shared state to decide whether to
 * show a prop ticket in the exit animation. TurnstileTicket keeps its color, which drives its
 * material, thumbnail, name, stacking and saved data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Store.Objects
{
	[Sims3.SimIFace.RuntimeExport]
	public class TicketMachine : GameObject 
	{
        /// <summary>
        /// The integer values, Blue 0 to Green 3, index kThumbHash and mThumbnailCache and are
        /// written by ExportContent, so the order of these members must match those four-entry
        /// arrays.
        /// </summary>
        public enum TicketColor
        {
            Blue,
            Red,
            Yellow,
            Green
        }

        /// <summary>
        /// Returns a price multiplier rather than a percent: 1.0 when there is no Sim or the Sim
        /// lacks Haggler, otherwise 1 minus the tuned percent over 100. For example, a tuned value
        /// of 10 gives 0.9.
        /// </summary>
        protected float GetSalePercentage(Sim sim)
        {
            float salePercentage = 1.0f;
            if (sim != null)
            {
                //Does Sim have Haggling skill (Haggler trait);                                          
                if (sim.HasTrait(TraitNames.Haggler))
                {
                    salePercentage *= 1f - TraitTuning.HagglerSalePercentAdd / 100f;
                }
            }
            return salePercentage;
        }

		/// <summary>
		/// Builds a single category, "All", holding one StoreItem per color. It creates one
		/// temporary ticket out of world, recolors it before each item so that each gets its own
		/// thumbnail, then destroys it.
		/// </summary>
		public Dictionary<string, List<StoreItem>> ItemDictionary(Sim sim)
		{
            Dictionary<string, List<StoreItem>> dictionary = new Dictionary<string, List<StoreItem>>();
            List<StoreItem> itemList = new List<StoreItem>();

            // Fallback thumbnail used when the temporary ticket cannot be created; in that case
            // all four items share this key.
            ThumbnailKey thumbKey = new ThumbnailKey(new ResourceKey(ResourceUtils.HashString64("accessoryTicket"), 0x2F7D0004, ResourceUtils.ProductVersionToGroupId((ProductVersion)uint.MaxValue)), ThumbnailSize.Medium, ResourceUtils.HashString32("thumbnail"), ResourceUtils.HashString32("Blue"));
            TurnstileTicket ticketBase = GlobalFunctions.CreateObjectOutOfWorld("accessoryTicket", (ProductVersion)uint.MaxValue) as TurnstileTicket;
            
            if (ticketBase != null)
            {
                // The color must be set before GetThumbnailKey, because the thumbnail is looked up
                // by the current color.
                ticketBase.SetColorEnum(TicketColor.Blue);
                thumbKey = ticketBase.GetThumbnailKey();
            }
            // The TicketColor passed here is the custom data that CreateTicketCallback later casts
            // back to choose the bought ticket's color.
            StoreItem item1 = new StoreItem(LocalizeString(false, "BlueTicketName", new object[0]), kTicketPriceBlue, TicketColor.Blue, thumbKey, "Blue", CreateTicketCallback, null, null);

            if (ticketBase != null)
            {
                ticketBase.SetColorEnum(TicketColor.Red);
                thumbKey = ticketBase.GetThumbnailKey();
            }
            StoreItem item2 = new StoreItem(LocalizeString(false, "RedTicketName", new object[0]), kTicketPriceRed, TicketColor.Red, thumbKey, "Red", CreateTicketCallback, null, null);

            if (ticketBase != null)
            {
                ticketBase.SetColorEnum(TicketColor.Yellow);
                thumbKey = ticketBase.GetThumbnailKey();
            }
            StoreItem item3 = new StoreItem(LocalizeString(false, "YellowTicketName", new object[0]), kTicketPriceYellow, TicketColor.Yellow, thumbKey, "Yellow", CreateTicketCallback, null, null);

            if (ticketBase != null)
            {
                ticketBase.SetColorEnum(TicketColor.Green);
                thumbKey = ticketBase.GetThumbnailKey();
            }
            StoreItem item4 = new StoreItem(LocalizeString(false, "GreenTicketName", new object[0]), kTicketPriceGreen, TicketColor.Green, thumbKey, "Green", CreateTicketCallback, null, null);

            if (ticketBase != null)
            {
                // Removes the temporary ticket so it does not stay alive out of world after the
                // catalog is built.
                ticketBase.Destroy();
            }

            itemList.Add(item1);
            itemList.Add(item2);
            itemList.Add(item3);
            itemList.Add(item4);
            dictionary.Add("All", itemList);
            return dictionary;
		}
        /// <summary>
        /// Produces the prefix for localization keys: "Sims3.Store.Objects" minus its first six
        /// characters is "Store.Objects", which becomes "Store/Objects/TicketMachine".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/TicketMachine";
        /// <summary>
        /// One material-state value per color, indexed by the color's integer value in
        /// GetThumbnailKey.
        /// </summary>
        private static readonly uint[] kThumbHash = new uint[] { 1325827433u, 980603538u, 2774173721u, 4147287986u };

		/// <summary>
		/// Per-machine state shared between CreateTicketCallback, which sets it,
		/// ShowShoppingDialog, which clears it, and BuyTurnstileTicket.Run, which reads it. Only
		/// the last created color is kept, so a purchase of several colors shows the last one in
		/// the exit animation.
		/// </summary>
		private bool mTicketsCreatedDuringPurchase = false;
		private TicketColor mTicketsCreatedDuringPurchaseColor;

		/// <summary>
		/// Passed to StartShopping as the markup percent, through PercentModifier.
		/// </summary>
		[Tunable, TunableComment("Range: int -100 to 100. Description: what percent of the catalog price to add to the item's price.  negative number decreases price")]
		private static int kPercentModifier = 0;

		/// <summary>
		/// Catalog prices per color, read when ItemDictionary builds each StoreItem.
		/// </summary>
		[Tunable, TunableComment("Price of this color ticket")]
		private static float kTicketPriceBlue = 10f;
		[Tunable, TunableComment("Price of this color ticket")]
		private static float kTicketPriceRed = 10f;
		[Tunable, TunableComment("Price of this color ticket")]
		private static float kTicketPriceGreen = 10f;
		[Tunable, TunableComment("Price of this color ticket")]
		private static float kTicketPriceYellow = 10f;

		public float PercentModifier
		{
            get
            {
                return kPercentModifier;
            }
		}

        /// <summary>
        /// Buys tickets: seats the Sim at the machine, opens the shopping dialog and, when
        /// something was bought, shows a prop ticket during the exit clip.
        /// </summary>
        private sealed class BuyTurnstileTicket : Interaction<Sim, TicketMachine>
        {
            /// <summary>
            /// Display-only prop for the exit animation; the bought tickets themselves come from
            /// CreateTicketCallback. Cleanup destroys this prop.
            /// </summary>
            TurnstileTicket mTicket;
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, TicketMachine, BuyTurnstileTicket>
            {
                protected override bool Test(Sim a, TicketMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                protected override string GetInteractionName(Sim actor, TicketMachine target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "BuyTicket", new object[] { actor });
                }

                public Definition()
                {
                }
            }

            protected override bool Run()
            {
                // Children use a different seat slot than older Sims.
                Slot sittingSlot = Slot.SittingDownLap;
                if (Actor.SimDescription.Child)
                {
                    sittingSlot = Slot.SittingForwardChildChair;
                }
                // Stops before any animation if the Sim cannot route to the slot or the slot is
                // taken.
                if (Actor.RouteToSlotAndCheckInUse(Target, sittingSlot) == false)
                {
                    return false;
                }
                StandardEntry();
                // ticketregister_store:x:ticketmachine
                EnterStateMachine("ticketregister_store", "Enter", "x", "ticketmachine");

                // Commodity updates cover the whole animation and dialog, and are ended before the
                // Sim leaves.
                BeginCommodityUpdates();
                AnimateSim("Buy");
                // Lets the Buy clip run for 20 simulator ticks before the dialog opens.
                Simulator.Sleep(20u);
                Target.ShowShoppingDialog(Actor);
                // Yields one more tick before reading the purchase flag that CreateTicketCallback
                // may have set.
                Simulator.Sleep(1);

                if (Target.mTicketsCreatedDuringPurchase)
                {
                    // Creates a fresh ticket of the recorded color purely as an animation prop,
                    // bound to the state machine's "accessoryticket" actor.
                    mTicket = GlobalFunctions.CreateObjectOutOfWorld("accessoryTicket", (ProductVersion)uint.MaxValue) as TurnstileTicket;
                    if (mTicket != null)
                    {
                        mTicket.SetColorEnum(Target.mTicketsCreatedDuringPurchaseColor);
                        mTicket.AddToUseList(Actor);
                        mCurrentStateMachine.SetPropActor("accessoryticket", mTicket.ObjectId);
                    }

                    AnimateSim("Exit");
                }
                else
                {
                    // Nothing was created during shopping, so the exit clip without a ticket is
                    // used.
                    AnimateSim("Exit_NoTickets");
                }

                bool succeeded = true;
                EndCommodityUpdates(succeeded);
                // Unlucky Sims get the shop-shame buff on every run, whether or not anything was
                // bought.
                if (Actor.TraitManager.HasElement(TraitNames.UnluckyTrait))
                {
                    Actor.BuffManager.AddElement(BuffNames.ShopShamePurchase, Origin.None);
                }
                // A count of 1 means this interaction is the only one queued; in that case the Sim
                // steps 1 to 10 units away from the machine instead of standing at it.
                if (Actor.InteractionQueue.Count == 1)
                {
                    Actor.RouteAway(1f, 10f, false, base.GetPriority(), base.Autonomous, base.CancellableByPlayer, true, RouteDistancePreference.NoPreference);
                }

                StandardExit();
                return succeeded;
            }

            /// <summary>
            /// Releases the prop ticket: removes the Sim from its use list, unparents it and
            /// destroys it, so no prop stays around after the interaction.
            /// </summary>
            public override void Cleanup()
            {
                if (mTicket != null)
                {
                    mTicket.RemoveFromUseList(Actor);
                    mTicket.UnParent();
                    mTicket.Destroy();
                }
                base.Cleanup();
            }

        }

		/// <summary>
		/// Same approach and Buy clip as BuyTurnstileTicket, but it never opens the shop and always
		/// ends with the no-ticket exit.
		/// </summary>
		private sealed class BrowseTurnstileTicket : Interaction<Sim, TicketMachine>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sim, TicketMachine, BrowseTurnstileTicket>
			{
                protected override bool Test(Sim a, TicketMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                protected override string GetInteractionName(Sim actor, TicketMachine target, InteractionObjectPair iop)
				{
                    return LocalizeString(actor.IsFemale, "BrowseTicket", new object[] { actor });
				}

				public Definition()
				{
				}
			}

			protected override bool Run()
			{
				Slot sittingSlot = Slot.SittingDownLap;
                if (Actor.SimDescription.Child)
				{
					sittingSlot = Slot.SittingForwardChildChair;
				}
                if (Actor.RouteToSlotAndCheckInUse(Target, sittingSlot) == false)
				{
					return false;
				}
				
                StandardEntry();
				// ticketregister_store:x:ticketmachine
                EnterStateMachine("ticketregister_store", "Enter", "x", "ticketmachine");
				
                BeginCommodityUpdates();
				AnimateSim("Buy");
				// Plays directly after Buy, since no dialog or purchase happens in between.
				AnimateSim("Exit_NoTickets");
				bool succeeded = true;
				EndCommodityUpdates(succeeded);
				if (Actor.TraitManager.HasElement(TraitNames.UnluckyTrait))
				{
					Actor.BuffManager.AddElement(BuffNames.ShopShamePurchase, Origin.None);
				}
                if (Actor.InteractionQueue.Count == 1)
				{
                    Actor.RouteAway(1f, 10f, false, base.GetPriority(), base.Autonomous, base.CancellableByPlayer, true, RouteDistancePreference.NoPreference);
				}
				StandardExit();
				return succeeded;
			}

		}

        public override void OnCreation()
        {
            base.OnCreation();
        }

		/// <summary>
		/// Registers both machine interactions when the object starts up.
		/// </summary>
		public override void OnStartup()
		{
			base.AddInteraction(TicketMachine.BuyTurnstileTicket.Singleton);
			base.AddInteraction(TicketMachine.BrowseTurnstileTicket.Singleton);
		}

		#region General

		/// <summary>
		/// Prefixes the name with the class key, for example
		/// "Store/Objects/TicketMachine:BuyTicket", and forwards the Sim's gender and parameters.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, TicketMachine.sLocalizationKey + ":" + name, parameters);
		}

		#endregion

        #region Ticket Purchase

        public bool ShowShoppingDialog(Sim sim)
        {

            // Turns the multiplier into a whole discount percent: 0.9 gives (1 - 0.9) * 100 = 10.
            // The int cast truncates toward zero.
            float salePercent = (1.0f - GetSalePercentage(sim)) * 100;

            Dictionary<string, List<StoreItem>> dictionary = ItemDictionary(sim);

            if (dictionary.Count <= 0)
            {
                return false;
            }

            // Cleared before shopping, so a flag left from an earlier purchase cannot make Run
            // show a prop ticket.
            mTicketsCreatedDuringPurchase = false;
            // Registers this machine as the active store before the shopping UI starts.
            ShoppingModel.CurrentStore = this;
            // Passes the markup and discount percents, the Sim's inventory, the finish callback
            // and the builder for the list of tickets the Sim can sell back.
            ShoppingRabbitHole.StartShopping(sim, dictionary, PercentModifier, (int)salePercent, 0, null, sim.Inventory, null, FinishedCallBack, CreateSellableObjectsList, true);
            return true;
        }

        /// <summary>
        /// Called by the shopping system for each bought item. customData is the TicketColor stored
        /// in the StoreItem; the new out-of-world ticket gets that color, and the machine records
        /// that a ticket of this color was created. The returned id identifies the created object
        /// to the shopping system.
        /// </summary>
        public ObjectGuid CreateTicketCallback(object customData, ref Simulator.ObjectInitParameters initData, Quality quality)
        {
            TurnstileTicket ticketBase = GlobalFunctions.CreateObjectOutOfWorld("accessoryTicket", (ProductVersion)uint.MaxValue) as TurnstileTicket;
            TicketColor c = (TicketColor)customData;
            ticketBase.SetColorEnum(c);

            mTicketsCreatedDuringPurchase = true;
            mTicketsCreatedDuringPurchaseColor = c;
            return ticketBase.ObjectId;
        }

        /// <summary>
        /// Nothing runs at the end of shopping; Run reads the purchase flag instead.
        /// </summary>
        private void FinishedCallBack(Sim customer, bool boughtItemForFamilyInventory)
        { }

        #endregion
        
        #region Ticket Selling

		/// <summary>
		/// Lists every ticket in the customer's inventory as sellable, labeled with its color name
		/// and priced at its current Value.
		/// </summary>
		public List<ISellableUIItem> CreateSellableObjectsList(Sim customer)
		{
			List<ISellableUIItem> SellableItems = new List<ISellableUIItem>();
			List<TurnstileTicket> allItems = customer.Inventory.FindAll<TurnstileTicket>(true);

			foreach (TurnstileTicket item in allItems)
			{
				// Enum.GetName turns the color into its member name, such as "Red".
				SellableUIItem sItem = new SellableUIItem(item, Enum.GetName(typeof(TicketColor), item.GetColorEnum()), item.Value);
				SellableItems.Add(sItem);
			}

			return SellableItems;
        }
        #endregion

        /// <summary>
        /// An inventory item whose only state beyond the base object is its color and two alarm
        /// handles.
        /// </summary>
        [Sims3.SimIFace.RuntimeExport]
		public class TurnstileTicket : GameObject, ICarryable, ISuctionable, INonPurgeableFromNPCInventory
		{
			public const string kPackageName = "TurnstileTicket";
			/// <summary>
			/// The "+" is the runtime's separator for a nested type, naming TurnstileTicket inside
			/// TicketMachine.
			/// </summary>
			public const string kScriptClass = "Sims3.Store.Objects.TicketMachine+TurnstileTicket";

			[Tunable]
			[TunableComment("Hours before a ticket self destructs")]
			static float kSelfDestructHours = 19;
			[Tunable]
            [TunableComment("Hours before ticket self destructs before we should force the sim to leave")]
			static float kTimeBeforeSelfDestructToForceOutside = 1;
			/// <summary>
			/// Both handles start invalid. Destroy removes them, and ExportContent and the tooltip
			/// read the time left on them.
			/// </summary>
			private AlarmHandle mSelfDestructAlarm = AlarmHandle.kInvalidHandle;
            private AlarmHandle mLeaveTheRoomAlarm = AlarmHandle.kInvalidHandle;

			private TicketColor mColor;
            /// <summary>
            /// Static, so every ticket shares one cached thumbnail per color, filled on first use
            /// by GetThumbnailKey.
            /// </summary>
            private static ThumbnailKey[] mThumbnailCache = new ThumbnailKey[4];

			/// <summary>
			/// Property-stream field ids for the three values ExportContent writes.
			/// </summary>
			private uint kColorField = 0xB009221A;
			private uint kTimeField = 0x945B36F9;
			private uint kPushField = 0x945B36FA;

			public TurnstileTicket()
			{ }

			public override void OnStartup()
			{
				// The ItemComponent lets the ticket live in a Sim's inventory; its InventoryParent
				// is what ForceToLeave uses to find the owner.
				base.AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
				base.AddInteraction(TicketMachine.TurnstileTicket.PickUp.Singleton);
			}

			public override void Destroy()
			{
                // Alarms are removed before base destruction so neither can fire for a destroyed
                // ticket.
                RemoveAlarm(mSelfDestructAlarm);
                RemoveAlarm(mLeaveTheRoomAlarm);
				base.Destroy();
			}

            /// <summary>
            /// Finds the Sim whose inventory holds this ticket. If any object on that Sim's current
            /// lot has "turnstile" in its instance name (case-sensitive), the Sim is sent to the
            /// yard once and the scan stops.
            /// </summary>
            private void ForceToLeave()
            {
                if (ItemComp != null && ItemComp.InventoryParent != null)
                {
                    Sim owner = ItemComp.InventoryParent.Owner as Sim;
                    if (owner != null)
                    {
                        foreach (GameObject g in owner.LotCurrent.GetObjects<GameObject>())
                        {
                            if (g.ObjectInstanceName.Contains("turnstile"))
                            {
                                VisitSituation.MakeSimExitToYard(owner.LotCurrent, owner);
                                return;
                            }
                        }
                    }
                }
            }

			/// <summary>
			/// Writes the color as an int, then the minutes left on the self-destruct alarm and on
			/// the leave alarm. Each write runs only if everything before it succeeded, and the
			/// first failure is returned.
			/// </summary>
			public override bool ExportContent(SimIFace.CustomContent.ResKeyTable resKeyTable, SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				bool succeeded = base.ExportContent(resKeyTable, objIdTable, writer);
				if (succeeded)
				{
					succeeded = writer.WriteInt32(kColorField, GetColorInt());
				}

				if (succeeded)
				{
                    succeeded = writer.WriteFloat(kTimeField, GetTimeLeft(mSelfDestructAlarm, TimeUnit.Minutes));
				}

                if (succeeded)
                {
                    succeeded = writer.WriteFloat(kPushField, GetTimeLeft(mLeaveTheRoomAlarm, TimeUnit.Minutes));
                }

				return succeeded;
			}

			#region Carryable Interface

			/// <summary>
			/// Carry settings: the approach radius, the "newspaper" carry model and the base-game
			/// product version for that model.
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
					return "newspaper";
				}
			}

			public ProductVersion CarryProductVersion
			{
                get
                {
                    return ProductVersion.BaseGame;
                }
			}

			#endregion


            /// <summary>
            /// Tickets stack only with other tickets of the same color, so two Red tickets stack
            /// and a Red and a Blue do not.
            /// </summary>
            public override bool StacksWith(IGameObject other)
            {
                TurnstileTicket castOther = other as TurnstileTicket;
                if (castOther != null && castOther.GetColorEnum() == mColor)
                {
                    return true;
                }
                return false;
            }
            

			/// <summary>
			/// Picks up a ticket into the Sim's inventory, then chains to the nearest ticket in the
			/// same room, so one command gathers them one after another.
			/// </summary>
			private sealed class PickUp : Interaction<Sim, TurnstileTicket>
			{

				public static readonly InteractionDefinition Singleton = new Definition();

				private sealed class Definition : InteractionDefinition<Sim, TurnstileTicket, PickUp>
				{
					protected override string GetInteractionName(Sim a, TurnstileTicket target, InteractionObjectPair interaction)
					{
                        return LocalizeString(a.IsFemale, "PickUp", new object[] { a });
					}

					protected override bool Test(Sim Actor, TurnstileTicket Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
					{
						return true;
					}
				}

				protected override bool Run()
				{
					// The ticket is carried first and then moved into inventory; if the inventory
					// step fails, no chaining happens.
					CarrySystem.PickUp(Actor, Target);
					bool succeeded = CarrySystem.PutInSimInventory(Actor);

					if (!succeeded)
					{
						return false;
					}

					TurnstileTicket NextTicket = null;
					// Starts at float.MaxValue so the first ticket in the room always becomes the
					// candidate; only tickets sharing the actor's room id are considered.
					float minDist = float.MaxValue;
					List<TurnstileTicket> objects = new List<TurnstileTicket>(Actor.LotCurrent.GetObjects<TurnstileTicket>());
					foreach (TurnstileTicket ticket in objects)
					{
						if (Actor.RoomId == ticket.RoomId)
						{
							float dist = Actor.GetDistanceToObject(ticket);
							if (dist < minDist)
							{
								NextTicket = ticket;
								minDist = dist;
							}
						}
					}

					// We want to ensure we call this nextState, so if something is aborted upstream we check if it was cancelled
					if (NextTicket != null && !base.Cancelled)
					{
						// The next pickup keeps this interaction's priority and autonomy and is
						// pushed as a continuation.
						InteractionInstance nextState = TurnstileTicket.PickUp.Singleton.CreateInstance(NextTicket, Actor, base.GetPriority(), base.Autonomous, true);
						base.TryPushAsContinuation(nextState);
					}

					return succeeded;
				}
			}

            /// <summary>
            /// On the first request for a color, copies the base thumbnail, turns off caching, sets
            /// that color's kThumbHash material state and adds the color's integer to the group id
            /// (Yellow adds 2). Later calls return the stored key.
            /// </summary>
            public override ThumbnailKey GetThumbnailKey()
            {
            if (mThumbnailCache[(int)mColor] == ThumbnailKey.kInvalidThumbnailKey)
                {
                    ThumbnailKey thumb = base.GetThumbnailKey();
                    thumb.mDoNotCache = true;
                    thumb.mMaterialState = kThumbHash[(int)mColor];
                    thumb.mDescKey.GroupId += (uint)mColor;
                    mThumbnailCache[(int)mColor] = thumb;
                }
                return mThumbnailCache[(int)mColor];
            }

            public override string GetLocalizedName()
            {
            // Builds the same "<Color>TicketName" key that ItemDictionary uses for the catalog
            // names.
            return LocalizeString(false, Enum.GetName(typeof(TicketColor), mColor) + "TicketName", new object[0]);
            }

            public int GetColorInt()
            {
                return (int)mColor;
            }

            public TicketColor GetColorEnum()
            {
                return mColor;
            }

            public void SetColorInt(int color)
            {
                // Casts without a range check; only values 0 to 3 match a color and its cache
                // slots.
                SetColorEnum((TicketColor)color);
            }

            /// <summary>
            /// Stores the color and applies the material of the same name.
            /// </summary>
            public void SetColorEnum(TicketColor color)
            {
                mColor = color;
                switch (mColor)
                {
                    case TicketColor.Blue:
                        SetMaterial("Blue");
                        break;

                    case TicketColor.Green:
                        SetMaterial("Green");
                        break;

                    case TicketColor.Red:
                        SetMaterial("Red");
                        break;

                    case TicketColor.Yellow:
                        SetMaterial("Yellow");
                        break;
                }
            }

            /// <summary>
            /// The first line is the ticket name. While no modal window is open, it adds the
            /// self-destruct time: whole hours when at least one remains, otherwise minutes. For
            /// example, 2.5 hours shows 2, and 0.75 hours truncates to 0 and shows 45 minutes.
            /// </summary>
            public override string ToTooltipString()
            {
                StringBuilder Text = new StringBuilder();
                Text.AppendLine(LocalizeString(false, Enum.GetName(typeof(TicketColor), mColor) + "TicketName", new object[0]));

                //If this isn't during a modal window
                if (UIManager.GetModalWindow() == null)
                {
                    if (((int)GetTimeLeft(mSelfDestructAlarm, TimeUnit.Hours)) > 0)
                    {                        
                        Text.AppendLine(LocalizeString(false, "SelfDestructTime", new object[] { (int)GetTimeLeft(mSelfDestructAlarm, TimeUnit.Hours) }));
                    }
                    else
                    {                        
                        Text.AppendLine(LocalizeString(false, "SelfDestructTimeMinutes", new object[] { (int)GetTimeLeft(mSelfDestructAlarm, TimeUnit.Minutes) }));
                    }
                }
                return Text.ToString();
            }

            public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
            {
                return new SimpleTextTooltip(ToTooltipString());
            }

            #region ISuctionable Members

            /// <summary>
            /// Always reports the suction as accepted.
            /// </summary>
            public bool OnSuctioned(Sim actor, bool isOutOfControl)
            {
                return true;
            }

			#endregion
		}
	}
}
