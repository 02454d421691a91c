/*
 * Runs a fruit and vegetable stand register. Sims can browse it, buy through a store dialog or
 * through a random autonomous purchase, tend the counter, or shoo the current tender away, and
 * items left on consignment are sold in batches. Three sim-id fields record who is tending, buying
 * and browsing, and each is zero when nobody holds that role; the tending loop watches the buying
 * and browsing ids to choose between its sell and stock animations. A purchase goes from Buy into
 * BuyItemsWithRegister, whose PostAnimation either opens the shopping dialog or hands off to
 * AutonomousBuy, which picks random stock, moves money and then runs SellConsignedItems.
 * Consignment sales use static curves and stand tuning for chance, price, reputation and fees, and
 * a pass with fromDailyAlarm set only ages items and returns the expired ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using static Sims3.UI.StyledNotification;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills.Generic;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// Subclasses supply the catalog, the register type and the price modifier. This base class
	/// holds the shared stand state, the consignment logic and the interactions that act on it.
	/// </summary>
	abstract public class FVShoppingRegister : GameObject, IShoppingRegister
	{
		static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(FVShoppingRegister.sLocalizationKey + ":" + name, parameters);
		}
		/// <summary>
		/// Worked through: replacing dots gives "Sims3/Store/Objects", and Substring(6) drops the
		/// six characters of "Sims3/", so the key is "Store/Objects/FruitVeggieStand".
		/// LocalizeString("Browse") then looks up "Store/Objects/FruitVeggieStand:Browse".
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Store.Objects".Replace(".", "/").Substring(6) + "/FruitVeggieStand";


		/// <summary>
		/// SimDescriptionId of the sim running TendRegister, or 0 when nobody tends.
		/// TendRegister.Test uses it to allow only one tender at a time, and ShooTender and the
		/// autonomous buy tests read it to find the tender.
		/// </summary>
		public ulong mTendingSimId;
		/// <summary>
		/// Nonzero only while a BuyWithRegister interaction is in its shopping loop or
		/// PostAnimation. The tender's loop callback treats a nonzero value as a cue to play
		/// "Sell".
		/// </summary>
		public ulong mBuyingSimId;
		/// <summary>
		/// Nonzero only while Browse is looping, and the tender reacts to it with "Stock" when no
		/// buyer is present.
		/// </summary>
		public ulong mBrowsingSimId;
		/// <summary>
		/// These curves are static, so every stand shares them. The five SaleChance curves map
		/// skill level, object value, past attempts, consignment age and quality to terms of the
		/// weighted sale chance. The two remaining curves turn quality into reputation and
		/// reputation into a fee fraction.
		/// </summary>
		public static Curve sSkillVsSaleChanceCurve;
		public static Curve sValueVsSaleChanceCurve;
		public static Curve sFrequencyVsSaleChanceCurve;
		public static Curve sAgeVsSaleChanceCurve;
		public static Curve sQualityVsSaleChanceCurve;
		public static Curve sQualityVsReputationCurve;
		public static Curve sReputationVsStoreFeeCurve;
		/// <summary>
		/// Stock entries that carry a quantity. AutonomousBuyItem picks from this list, and
		/// RemoveObjectForSale drops an entry once its quantity reaches zero.
		/// </summary>
		public List<FruitVeggieStand.FruitVeggieStandObjectData> mObjectsForSale;
		/// <summary>
		/// Compared against VegetableStandClassic when the shopping dialog opens, to set the last
		/// StartShopping argument.
		/// </summary>
		abstract public RegisterType GetRegisterType
		{
			get;
		}

		abstract public float PercentModifier
		{
			get;
		}


		/// <summary>
		/// Builds the catalog the shopping dialog shows. AutonomousBuyItem also calls it only to
		/// fill mObjectsForSale when that list is null and discards the result, so implementations
		/// are expected to populate the list.
		/// </summary>
		abstract public Dictionary<string, List<StoreItem>> ItemDictionary(Sim sim);
		abstract public List<ISellableUIItem> CreateSellableObjectsList(Sim customer);

		/// <summary>
		/// Hook that FinishedCallBack calls after every shopping session, including one with a null
		/// customer.
		/// </summary>
		protected virtual void ShoppingCompleted(Sim customer)
		{
		}

		/// <summary>
		/// Registers the player-facing interactions on the object; the debug ones come from
		/// AddDebugInteractions.
		/// </summary>
		public override void OnStartup()
		{
			AddInteraction(FVShoppingRegister.Browse.Singleton);
			AddInteraction(FVShoppingRegister.Buy.Singleton);
			AddInteraction(FVShoppingRegister.TendRegister.Singleton);
			AddInteraction(FVShoppingRegister.ShooTender.Singleton);
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
		    debugInteractions.Add(DEBUG_AUTOBUY.Singleton);
		    debugInteractions.Add(DEBUG_BUY.Singleton);
		    base.AddDebugInteractions(debugInteractions);
		}

		public override void Dispose()
		{
		}

		/// <summary>
		/// Pairs a consigned object with its age in days. The daily pass of SellConsignedItems
		/// raises Age, and Age indexes the consignment price table.
		/// </summary>
		[PersistableAttribute()]
		public class ConsignedObject : ICancelSellableUIItem, ISellableUIItem, IShopItem
		{
			IGameObject mObject;
			private int mAge;
			public IGameObject Object
			{
				get
				{
					return this.mObject;
				}
			}
			public int Age
			{
				get
				{
					return this.mAge;
				}
				set
				{
					this.mAge = value;
				}
			}
			/// <summary>
			/// Example: with a lifespan of 3 and Age 1, this returns 2. SellConsignedItems returns
			/// an item once Age reaches the lifespan.
			/// </summary>
			public int DaysRemaining
			{
				get
				{
                    return FruitVeggieStand.kConsignmentLifespan - this.Age;
				}
			}
			/// <summary>
			/// The public constructor is the only one that attaches an object and starts the age at
			/// 0.
			/// </summary>
			private ConsignedObject()
			{
			}
			public ConsignedObject(IGameObject obj)
			{
				this.mObject = obj;
				this.mAge = 0;
			}
			/// <summary>
			/// Crafted quality is checked first, then sculpture quality, and anything else counts
			/// as neutral. SellConsignedItems uses the result for positive feedback and reputation,
			/// and GetChanceOfSale uses it for the quality term.
			/// </summary>
			public float GetQuality()
			{
			    ICraft craftObject = this.mObject as ICraft;
			    if(craftObject != null)
				{
					return QualityHelper.GetQualityValue(craftObject.GetQuality());
				}

				if(this.mObject.SculptureComponent != null)
				{
					return QualityHelper.GetQualityValue(this.mObject.SculptureComponent.GetStandardQuality());
				}

				return QualityHelper.GetQualityValue(Quality.Neutral);
			}
            #region ISellableUIItem Members
            /// <summary>
            /// Each consigned entry stands for exactly one object, so the count is fixed and the
            /// setter ignores assignments.
            /// </summary>
            public int NumInInventory
            {
                get
                {
                    return 1;
                }
                set
                {
                }
            }

            public ObjectGuid ItemRef
            {
                get
                {
                    return this.mObject.ObjectId;
                }
            }

            public string DisplayName
            {
                get
                {
                    return this.mObject.GetLocalizedName();
                }
            }

            public string StoreUIItemID
            {
                get
                {
                    return this.mObject.ObjectId.ToString();
                }
            }

            /// <summary>
            /// Both prices report the object's full current Value; the age-based consignment
            /// discount is applied only in GetValueOfSale.
            /// </summary>
            public int OrigPrice
            {
                get
                {
                    return this.mObject.Value;
                }
            }

            public int ActualPrice
            {
                get
                {
                    return this.mObject.Value;
                }
            }

            public ThumbnailKey Thumbnail
            {
                get
                {
                    return this.mObject.GetThumbnailKey();
                }
            }

            #endregion
        }

		/// <summary>
		/// Past sale attempts keyed by object id and read as a float. An object with no entry
		/// counts as zero attempts.
		/// </summary>
		public Dictionary<ObjectGuid, float> mConsignAttempts = new Dictionary<ObjectGuid, float>();
        /// <summary>
        /// Consigned items keyed by the consigner's SimDescriptionId. SellConsignedItems removes
        /// entries from these lists as items sell or expire.
        /// </summary>
        public Dictionary<ulong, List<ConsignedObject>> mConsignedObjects = new Dictionary<ulong, List<ConsignedObject>>();

		public static void ParseData()
		{
			XmlDbData data = XmlDbData.ReadData("Register");
			if(data != null)
			{
				object tables = data.Tables;
			}
		}

		public static void Shutdown()
		{
		}
		/// <summary>
		/// Builds a positive notification listing the sale total and fee, the top-priced items, an
		/// optional trait line, positive feedback and a note about unsold items. It is shown only
		/// to a selectable selling sim.
		/// </summary>
		public void ShowSoldItemsTNS(List<Pair<int, IGameObject>> soldItems, Sim sellingSim, int fees, bool someItemsDidntSell, int totalValueOfSales, bool someItemReceivedPositiveFeedback, string itemReceivingPositiveFeedbackName)
		{
			sellingSim.SimDescription.SkillManager.AddElement(SkillNames.Consignment);


			StringBuilder dialog = new StringBuilder();
			dialog.Append(Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:ItemsSoldHeader", new object[]
			{
				totalValueOfSales,
				fees
			}));
			dialog.Append(Environment.NewLine);
			dialog.Append(Environment.NewLine);

			// Sorts by sale value, highest first. For example, values 30 and 80 come out as 80
			// then 30, so the bullet loop below lists the best sales.
			soldItems.Sort(delegate(Pair<int, IGameObject> x, Pair<int, IGameObject> y)
			               {
			                   return y.First - x.First;
			               }
			    );

			// Lists at most kNumberOfTopSellingItems bullets and stops earlier when fewer items
			// sold.
			for(int i = 0; (i < FruitVeggieStand.kNumberOfTopSellingItems) && (i < soldItems.Count); ++i)
			{
				dialog.Append(Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:ItemSoldBullet", new object[]
				{
					soldItems[i].Second.GetLocalizedName(),
					soldItems[i].First
				}));
				dialog.Append(Environment.NewLine);
			}

			if(sellingSim.SimDescription.TraitManager.HasElement(TraitNames.SuaveSeller))
			{
				dialog.Append(Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:SuaveSellerMention", new object[]
				{
					sellingSim
				}));
			}

			if(someItemReceivedPositiveFeedback)
			{
				dialog.Append(Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:PositiveFeedbackMention", new object[]
				{
					itemReceivingPositiveFeedbackName
				}));
				dialog.Append(Environment.NewLine);
				dialog.Append(Environment.NewLine);
			}

			if(someItemsDidntSell)
			{
				dialog.Append(Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:SomeItemsUnsold", new object[0]));
			}

			sellingSim.ShowTNSAndPlayStingIfSelectable(dialog.ToString(), NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, sellingSim.ObjectId, "sting_sales_succes");
		}


		/// <summary>
		/// Adds five weighted curve terms (skill level, value, past attempts, age and quality) and
		/// applies a multiplier once the reputation lifetime opportunity is done. The result is
		/// passed to RandomChance01, so a probability at or above 1 means a sure sale under that
		/// reading.
		/// </summary>
		private float GetChanceOfSale(Sim actor, ConsignedObject obj)
		{
            Consignment cc = actor.SkillManager.GetSkill<Consignment>(SkillNames.Consignment);

			float numPastAttempts;
			// TryGetValue leaves numPastAttempts at 0 when the object has no entry, so the
			// frequency curve is then read at zero.
			mConsignAttempts.TryGetValue(obj.Object.ObjectId, out numPastAttempts);

			// weights
            float probability =
                (FruitVeggieStand.kSaleProbabilitySkillWeight * sSkillVsSaleChanceCurve.Fx(cc.SkillLevel)) +
                (FruitVeggieStand.kSaleProbabilityValueWeight * sValueVsSaleChanceCurve.Fx(obj.Object.Value)) +
                (FruitVeggieStand.kSaleProbabilityFrequencyWeight * sFrequencyVsSaleChanceCurve.Fx(numPastAttempts)) +
                (FruitVeggieStand.kSaleProbabilityAgeWeight * sAgeVsSaleChanceCurve.Fx(obj.Age)) +
                (FruitVeggieStand.kSaleProbabilityQualityWeight * sQualityVsSaleChanceCurve.Fx(obj.GetQuality()));

			if(cc.OppReputationLifetimeOpportunityCompleted)
			{
                probability *= FruitVeggieStand.kReputationOpportunitySaleMultiplier;
			}

			return probability;
		}

		/// <summary>
		/// Price is the object value times the price-table entry for its age, then times each
		/// seller trait multiplier. Example: value 50 and a table entry of 0.8 give 40, and the int
		/// cast drops any fraction. The age must stay within the price table's bounds.
		/// </summary>
		public int GetValueOfSale(ConsignedObject obj, SimDescription desc)
		{
		    float saleValue = ((obj.Object.Value * FruitVeggieStand.kConsignmentPrices[obj.Age]));
			if(desc != null)
			{
				if(desc.TraitManager.HasElement(TraitNames.SuaveSeller))
				{
					saleValue *= TraitTuning.SuaveSellerSellMultiplierConsignment;
				}

				if(desc.TraitManager.HasElement(TraitNames.BornSalesman))
				{
					saleValue *= TraitTuning.BornSalesmanSellMultiplierConsignment;
				}
			}
			return (int)saleValue;
		}

		/// <summary>
		/// With fromDailyAlarm set, this only ages each item and returns the ones at or past the
		/// lifespan. Otherwise it tries to sell each item up to a random cap, grants buffs,
		/// reputation, events and gardener career credit, pays the household the total minus a fee,
		/// and destroys the sold objects. Any pass that sells or returns an item dereferences the
		/// seller's created sim.
		/// </summary>
		public void SellConsignedItems(bool fromDailyAlarm, SimDescription simDescription)
		{
			// Returns early when this consigner has no list. The description itself must be
			// non-null because its id is read here.
			if(this.mConsignedObjects == null || this.mConsignedObjects.Count < 0 || !this.mConsignedObjects.ContainsKey(simDescription.SimDescriptionId))
			{
				return;
			}
			// Ensures the Consignment skill exists before its tracking methods are called below.
			Consignment skill = simDescription.SkillManager.AddElement(SkillNames.Consignment) as Consignment;
			bool someItemsDidntSell = false;
			int totalValueOfSales = 0;
			List<Pair<int, IGameObject>> soldItems = new List<Pair<int, IGameObject>>();
			bool someItemReceivedPositiveFeedback = false;
			string itemReceivingPositiveFeedbackName = null;

			Sim actor = simDescription.CreatedSim;

			List<ConsignedObject> objectsForSale = this.mConsignedObjects[simDescription.SimDescriptionId];
			// Caps the number of sales in this pass at a random value from 4 to 8. Items beyond
			// the cap are still checked for expiry.
			int maxSales = RandomUtil.GetInt(4, 8);
			int i = 0;
			// i advances only when an item stays in the list. A removal shifts the next item into
			// slot i, so the loop re-reads the same index.
			while(i < objectsForSale.Count)
			{
				// A daily pass never tries to sell; it raises Age by one and falls through to the
				// expiry check.
				if(fromDailyAlarm)
				{
					objectsForSale[i].Age += 1;
				}
				else if(soldItems.Count < maxSales && RandomUtil.RandomChance01(GetChanceOfSale(actor, objectsForSale[i])))
				{
					int value = GetValueOfSale(objectsForSale[i], simDescription);
					totalValueOfSales += value;

					// Compares the sale price to the full object value. Example: a 40 sale on a 50
					// object gives 0.8, which earns MadeAGoodSale if the threshold is 0.8 or
					// lower.
					if((float)value / (float)objectsForSale[i].Object.Value >= FruitVeggieStand.kMadeGoodSaleThreshold)
					{
						actor.BuffManager.AddElement(BuffNames.MadeAGoodSale, Origin.None);
					}

					float quality = objectsForSale[i].GetQuality();

					// Only the first lucky item in a pass gets feedback. Born Salesman sellers use
					// their own quality threshold and chance range instead of the stand's, and the
					// chance is interpolated between the minimum and maximum as quality rises from
					// the threshold to 1.
					if(!someItemReceivedPositiveFeedback)
					{
						if((simDescription.TraitManager.HasElement(TraitNames.BornSalesman) && quality >= TraitTuning.BornSalesmanQualityMinimumThresholdForPositiveFeedback && RandomUtil.InterpolatedChance(TraitTuning.BornSalesmanQualityMinimumThresholdForPositiveFeedback, 1.0f, TraitTuning.BornSalesmanQualityMinimumChanceOfPositiveFeedback, TraitTuning.BornSalesmanQualityMaximumChanceOfPositiveFeedback, quality)) ||
						   (!simDescription.TraitManager.HasElement(TraitNames.BornSalesman) && quality >= FruitVeggieStand.kQualityMinimumThreshold && RandomUtil.InterpolatedChance(FruitVeggieStand.kQualityMinimumThreshold, 1.0f, FruitVeggieStand.kQualityMinimumChanceOfPositiveFeedback, FruitVeggieStand.kQualityMaximumChanceOfPositiveFeedback, quality)))
						{
							someItemReceivedPositiveFeedback = true;
							itemReceivingPositiveFeedbackName = objectsForSale[i].DisplayName;
							skill.TrackReputationChange(FruitVeggieStand.kReputationBonusForPositiveFeedback);
						}
					}

					// Reputation comes from the quality curve. Both multipliers apply only to a
					// positive gain, so a negative result is never amplified.
					float reputationEarned = FVShoppingRegister.sQualityVsReputationCurve.Fx(quality);

					if(skill.OppItemsSoldLifetimeOpportunityCompleted && reputationEarned > 0)
					{
						reputationEarned *= FruitVeggieStand.kSellXItemsOpportunityReputationGainMultiplier;
					}

					if(simDescription.TraitManager.HasElement(TraitNames.BornSalesman) && reputationEarned > 0)
					{
						reputationEarned *= TraitTuning.BornSalesmanReputationOnSaleBonusMultiplier;
					}

					soldItems.Add(new Pair<int, IGameObject>(value, objectsForSale[i].Object));
					skill.TrackConsignmentSale(objectsForSale[i].Object, value, reputationEarned);
					EventTracker.SendEvent(EventTypeId.kConsignmentItemSold, actor);

					SkillBasedCareer career = actor.OccupationAsSkillBasedCareer;
					if(career != null && career.Guid == OccupationNames.SkillBasedCareerGardener)
					{
						actor.Occupation.UpdatePerformanceOrExperience(FruitVeggieStand.kSelfEmployedGardnerExperienceBump);
						actor.Occupation.UpdateCareer(FruitVeggieStand.kSelfEmployedGardnerCareerBump);
					}

					GameObject gameObject = objectsForSale[i].Object as GameObject;
					if(gameObject != null)
					{
						gameObject.NotifySellBase(actor, value);
					}
					// A sold item leaves the list here, and continue skips the expiry check for
					// it; the object is destroyed only after payment below.
					objectsForSale.RemoveAt(i);
					continue;
				}

				// Expired items go back to the seller's inventory with their interactions
				// re-enabled and count as unsold for the notification.
				if(objectsForSale[i].Age >= FruitVeggieStand.kConsignmentLifespan)
				{
					someItemsDidntSell = true;
					skill.TrackConsignmentReturn();
					actor.Inventory.TryToAdd(objectsForSale[i].Object);
					objectsForSale[i].Object.EnableInteractions();
					objectsForSale.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
			if(soldItems.Count > 0)
			{
				// The fee is the pre-bonus total times the reputation fee curve, with a floor of
				// 1. Example: a total of 100 with a curve value of 0.2 gives a fee of 20, and a
				// total of 2 with 0.2 gives 0.4, which is raised to 1.
				float value = Math.Max(1f, totalValueOfSales * FVShoppingRegister.sReputationVsStoreFeeCurve.Fx(skill.Reputation));

				if(skill.OppMoneyMadeLifetimeOpportunityCompleted)
				{
					value *= FruitVeggieStand.kMakeXSimoleonsOpportunityConsignmentFeeMultiplier;
				}

				ShowSoldItemsTNS(soldItems, actor, (int)value, someItemsDidntSell, totalValueOfSales, someItemReceivedPositiveFeedback, itemReceivingPositiveFeedbackName);

				float bonusMultiplier = 1.0f;

				SkillBasedCareer career = actor.OccupationAsSkillBasedCareer;
				if(career != null && career.Guid == OccupationNames.SkillBasedCareerGardener)
				{
					int gardenerLevel = career.Level;

					// Clamps the career level to 9 so it can index the ten-slot purchase bonus
					// table at 0 through 9.
					if(gardenerLevel > 9)
					{
						gardenerLevel = 9;
					}

					bonusMultiplier += FruitVeggieStand.kSelfEmployedGardnerPurchaseBonus[gardenerLevel];
				}

				// The total is scaled by the multiplier, so with no gardener bonus (multiplier 1)
				// a 100 total stays 100; a gardener bonus of 0.25 makes it 125.
				totalValueOfSales = (int)(totalValueOfSales * bonusMultiplier);

				// The household receives the bonus-scaled total minus the fee. The notification
				// above was built earlier, so it shows the total before the gardener bonus.
				simDescription.Household.ModifyFamilyFunds(totalValueOfSales - (int)value);

				// The objects are destroyed only after the notification has read their names and
				// the money has moved.
				foreach(Pair<int, IGameObject> item in soldItems)
				{
					item.Second.Destroy();
				}
                // Reports the same net amount that was added to the family funds.
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kMadeMoneySellingVeggies, actor, null, (totalValueOfSales - (int)value)));
			}
			else if(!fromDailyAlarm)
			{
				// A manual pass that sold nothing but returned items shows the negative notice; a
				// daily pass stays silent.
				if(someItemsDidntSell)
				{
					actor.ShowTNSAndPlayStingIfSelectable(Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:AllItemsUnsold", new object[0]), NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, actor.ObjectId, "sting_sales_fail");
				}
			}
		}



		/// <summary>
		/// Returns true and adds RunOutOfBuffs to the sim's exit reasons when the sim is in motive
		/// distress other than hunger, social or comfort, or when it has a permanent bladder,
		/// sleepy or tired moodlet. Interaction tests call this as well, so a failed test also
		/// leaves that exit reason on the sim.
		/// </summary>
		public bool CheckForMotiveFailure(Sim actor)
		{
			if(actor.Motives.MotiveInDistress != null)
			{
				BuffNames name = actor.Motives.MotiveInDistress.Guid;
				if (actor.Motives.InMotiveDistress
                    && name != FruitVeggieStand.kHungerDistressBuff
                    && name != FruitVeggieStand.kSocialDistressBuff
                    && name != FruitVeggieStand.kComfortDistressBuff)
				{
					actor.AddExitReason(ExitReason.RunOutOfBuffs);
					return true;
				}
			}

			// Only permanent moodlets count here; a temporary sleepy or tired buff does not end
			// the interaction.
			foreach(BuffInstance buff in actor.BuffManager.Buffs)
			{
				if(buff.mBuff.PermaMoodlet)
				{
					if(buff.mBuff is BuffHasToPee || buff.mBuff is BuffSleepy || buff.mBuff is BuffTired)
					{
						actor.AddExitReason(ExitReason.RunOutOfBuffs);
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Returns the fraction of full price the sim pays. Example: a Haggler with
        /// HagglerSalePercentAdd of 10 gets 0.9, and ShowShoppingDialog turns that into a discount
        /// of 10.
        /// </summary>
        protected virtual float GetSalePercentage(Sim sim)
        {
            float salePercent = 1f;

            if (sim != null && sim.HasTrait(TraitNames.Haggler))
            {
                salePercent -= (TraitTuning.HagglerSalePercentAdd / 100f);
            }

            return salePercent;
        }

		/// <summary>
		/// Returns false without opening anything when the catalog is empty. Otherwise it opens the
		/// shopping UI with this stand's modifier, the discount, the sim's inventory and callbacks
		/// for completion and for listing items the sim can sell.
		/// </summary>
		public bool ShowShoppingDialog(Sim sim)
		{
			float discount = (1f - this.GetSalePercentage(sim)) * 100f;

			Dictionary<string, List<StoreItem>> dictionary = this.ItemDictionary(sim);
            if (dictionary.Count == 0)
            {
                return false;
            }

            // Sets this stand as the current store before the shopping UI opens.
            ShoppingModel.CurrentStore = this;

			// The final flag is false only for a classic vegetable stand register and true for
			// every other type.
			ShoppingRabbitHole.StartShopping(sim, dictionary, this.PercentModifier, (int)discount, 0, null, sim.Inventory, null, new ShoppingRabbitHole.ShoppingFinished(this.FinishedCallBack), new ShoppingRabbitHole.CreateSellableCallback(this.CreateSellableObjectsList), false == (this.GetRegisterType == RegisterType.VegetableStandClassic));
            return true;
        }
		
		/// <summary>
		/// A notification and a liking boost with the tender follow only a purchase for the family
		/// inventory. ShoppingCompleted runs in every case.
		/// </summary>
		private void FinishedCallBack(Sim customer, bool boughtItemForFamilyInventory)
		{
			if(customer != null)
			{
				if(boughtItemForFamilyInventory)
				{
					customer.ShowTNSIfSelectable(FVShoppingRegister.LocalizeString("PurchaseForFamilyInventory", new object[0]), NotificationStyle.kGameMessagePositive);
					this.SoldItemImproveLTR(customer);
				}
			}

			this.ShoppingCompleted(customer);
		}
		public bool BuyAndEatFood(Sim sim, bool autonomous)
		{
			return true;
		}

		/// <summary>
		/// Does nothing when nobody is tending. Otherwise it raises the buyer's liking for the
		/// tender, boosted for an Ambitious buyer, shows feedback on both sims for the relationship
		/// change, and gives an Ambitious tender an aspiration mood effect.
		/// </summary>
		public void SoldItemImproveLTR(Sim sim)
		{
			Sim tender = SimDescription.GetCreatedSim(this.mTendingSimId);

			if(tender != null)
			{
				Relationship relationship = Relationship.Get(sim, tender, true);
				if(relationship != null)
				{
					// The relationship type is captured before and after the liking update so the
					// feedback can show any change in type.
					LongTermRelationshipTypes former = relationship.LTR.CurrentLTR;
					float updateValue = FruitVeggieStand.kPurchasedItemLTRBoost;
					if(sim.HasTrait(TraitNames.Ambitious))
					{
						updateValue *= FruitVeggieStand.kAmbitiousSimLTRBoost;
					}
                    
					relationship.LTR.UpdateLiking(updateValue);
					LongTermRelationshipTypes now = relationship.LTR.CurrentLTR;
					int serialId = SocialComponent.SetSocialFeedback(CommodityTypes.Projectile, sim, true, 0, former, now);
					SocialComponent.SetSocialFeedback(CommodityTypes.Projectile, tender, true, 0, former, now);
				}

				if(tender.HasTrait(TraitNames.Ambitious))
				{
					tender.MoodManager.AddEffect(MoodAxis.Aspiration, FruitVeggieStand.kAmbitiousSimMoodBoost);
				}
			}
		}

		/// <summary>
		/// Each call takes one unit. An entry is removed from the list when its quantity reaches
		/// zero or lower.
		/// </summary>
		public void RemoveObjectForSale(FruitVeggieStand.FruitVeggieStandObjectData obj)
		{
		    if (null == obj || mObjectsForSale == null)
		    {
		        return;
		    }

		    --obj.mQuantity;
		    if (0 >= obj.mQuantity)
		    {
		        mObjectsForSale.Remove(obj);
		    }
		}

        /// <summary>
        /// Picks the payee household: the tender's household when someone tends, or the lot's
        /// household when nobody tends and the buyer is outside the owner household. With no payee,
        /// no money moves. The buyer is charged only when it has a household, and the payee is paid
        /// either way.
        /// </summary>
        public void DoAutonomousBuy(Sim sim, FruitVeggieStand.FruitVeggieStandObjectData buyObj)
        {
            if (null == sim || null == buyObj)
            {
                return;
            }

            Household household = null;

            if (0 != mTendingSimId)
            {
                Sim tender = SimDescription.GetCreatedSim(mTendingSimId);

                if (null != tender)
                {
                    household = tender.Household;
                }
            }
            else if (false == SimIsInOwnerHousehold(sim))
            {
                household = LotCurrent.Household;
            }

            if (null != household)
            {
                if (null != sim.Household)
                {
                    sim.Household.ModifyFamilyFunds(-buyObj.GetValue());
                }

                household.ModifyFamilyFunds(buyObj.GetValue());
            }
        }

        // Generate a random purchase at the register
        public bool AutonomousBuyItem(Sim sim)
        {
            // Sims from the owner household never buy here, and they get false. Every other path
            // returns true, even when nothing was bought.
            if (SimIsInOwnerHousehold(sim))
            {
                return false;
            }

            // One to several purchases per visit. The same stock entry can be picked more than
            // once and loses one unit each time.
            int numberOfPurchases = RandomUtil.GetInt(5) + 1;

            // ItemDictionary is called only to fill mObjectsForSale; its returned catalog is not
            // used here.
            if (null == mObjectsForSale)
            {
                ItemDictionary(sim);
            }

            if (null != mObjectsForSale && 0 < mObjectsForSale.Count)
            {
                for (int purchase = 0; purchase < numberOfPurchases; ++purchase)
                {
                    int index = RandomUtil.GetInt(mObjectsForSale.Count - 1);

                    // Only an index inside the current list is used. The list can shrink as
                    // RemoveObjectForSale drops empty entries, so the count is re-read on each
                    // purchase.
                    if (0 <= index && index < mObjectsForSale.Count)
                    {
                        FruitVeggieStand.FruitVeggieStandObjectData buyObj = mObjectsForSale[index];

                        DoAutonomousBuy(sim, buyObj);
                        RemoveObjectForSale(buyObj);
                    }
                }
            }

            // With no tender, every consigner whose sim is created and in the active household
            // gets a sale pass, and the buyer gets the liking boost. With a tender, only the
            // tender's consignments are tried.
            SimDescription tenderDesc = (SimDescription.Find(mTendingSimId));

            if (null == tenderDesc)
            {
                if (null != mConsignedObjects)
                {
                    foreach (ulong descId in mConsignedObjects.Keys)
                    {
                        SimDescription desc = SimDescription.Find(descId);

                        if (null != desc)
                        {
                            if (null != desc.CreatedSim)
                            {
                                if (desc.CreatedSim.IsInActiveHousehold)
                                {
                                    SellConsignedItems(false, desc);
                                }
                            }
                        }
                    }
                }

                SoldItemImproveLTR(sim);
            }
            else
            {
                SellConsignedItems(false, tenderDesc);
            }


            return true;
        }
		#region Interactions
		/// <summary>
		/// Routes to slot 0 and loops a browsing animation while mBrowsingSimId is set. The loop
		/// ends on motive failure or once its lifetime passes kMaxBrowseMaxTimeInMinutes, and the
		/// id is cleared after the exit state is requested.
		/// </summary>
		private sealed class Browse : Interaction<Sim, FVShoppingRegister>
		{
			[Tunable]
			[TunableComment("Range: int 1-x. Description: how long after sim plays look at before exiting browse interaction")]
			private static int kMaxBrowseMaxTimeInMinutes = 10;

			public static readonly InteractionDefinition Singleton = new Browse.Definition();

			protected override bool Run()
			{
				if(!this.Actor.RouteToSlot(this.Target, Slot.RoutingSlot_0))
				{
					return false;
				}

				base.StandardEntry();
				base.BeginCommodityUpdates();
				base.EnterStateMachine("fruitveggiestand_store", "ShopStart", "y", "FruitVeggieStand");
				this.mCurrentStateMachine.RequestState(true, "y", "shopLoop");
				// Setting this id makes a tending sim play its stock animation on its next loop.
				this.Target.mBrowsingSimId = this.Actor.SimDescription.SimDescriptionId;

				DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.BrowseLoopDelegate), this.mCurrentStateMachine);
				this.mCurrentStateMachine.RequestState(true, "y", "ShopExit");
				this.Target.mBrowsingSimId = 0uL;
				base.EndCommodityUpdates(true);
				base.StandardExit();
				return true;
			}

			private void BrowseLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if(this.Target.CheckForMotiveFailure(this.Actor))
				{
					this.Actor.AddExitReason(ExitReason.Finished);
					return;
				}

				// Example: with the tuned 10, the loop exits with DefaultTimeout once its lifetime
				// exceeds 10.
				if(loopData.mLifeTime > kMaxBrowseMaxTimeInMinutes)
				{
					this.Actor.AddExitReason(ExitReason.DefaultTimeout);
				}
			}

			private sealed class Definition : InteractionDefinition<Sim, FVShoppingRegister, FVShoppingRegister.Browse>
			{
				/// <summary>
				/// Shows a closed tooltip when the stand is unavailable and a mood tooltip when
				/// CheckForMotiveFailure is true.
				/// </summary>
				protected override bool Test(Sim a, FVShoppingRegister target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if(!target.InteractionTestAvailability())
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(FVShoppingRegister.LocalizeString("Closed", new object[0]));
						return false;
					}

					if(target.CheckForMotiveFailure(a))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", new object[]
						{
							a
						}));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, FVShoppingRegister target, InteractionObjectPair iop)
				{
					return FVShoppingRegister.LocalizeString("Browse", new object[0]);
				}
			}
		}

		/// <summary>
		/// Does no routing or animation itself; it pushes BuyItemsWithRegister as a continuation
		/// with the same priority, autonomy and cancel setting.
		/// </summary>
		private sealed class Buy : Interaction<Sim, FVShoppingRegister>
		{


			protected override bool Run()
			{
				InteractionInstance interactionInstance = FVShoppingRegister.BuyItemsWithRegister.BuyItemsSingleton.CreateInstance(this.Target, this.Actor, this.Actor.InheritedPriority(), base.Autonomous, base.CancellableByPlayer);
				this.Actor.InteractionQueue.PushAsContinuation(interactionInstance, false);
				return true;
			}

			private sealed class Definition : InteractionDefinition<Sim, FVShoppingRegister, FVShoppingRegister.Buy>
			{

				protected override bool Test(Sim a, FVShoppingRegister target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if(target.CheckForMotiveFailure(a))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", new object[]
						{
							a
						}));
						return false;
					}

					// Autonomous buyers from the active household, or from the tender's household,
					// are filtered out before availability is checked.
					if(isAutonomous)
					{
						// no autonomously buying from our own tender
                        if (a.IsInActiveHousehold)
                        {
                            return false;
                        }

						Sim tender = SimDescription.GetCreatedSim(target.mTendingSimId);

						if(tender != null && tender.Household == a.Household)
						{
							return false;
						}
					}

                    return target.InteractionTestAvailability();
				}

				protected override string GetInteractionName(Sim actor, FVShoppingRegister target, InteractionObjectPair iop)
				{
					return FVShoppingRegister.LocalizeString("Buy", new object[0]);
				}
			}

			public Buy()
			{
			}
			public static readonly InteractionDefinition Singleton = new Buy.Definition();
		}

        /// <summary>
        /// Forwards to AutonomousBuy with the same test rules as Buy, but without the mood check.
        /// </summary>
        internal class Buy_Food : Interaction<Sim, FVShoppingRegister>
        {
            protected override bool Run()
            {
                base.StandardEntry();
                base.BeginCommodityUpdates();
                InteractionInstance interactionInstance = FVShoppingRegister.AutonomousBuy.AutonomousBuySingleton.CreateInstance(this.Target, this.Actor, this.Actor.InheritedPriority(), base.Autonomous, base.CancellableByPlayer);
                this.Actor.InteractionQueue.PushAsContinuation(interactionInstance, false);
                base.EndCommodityUpdates(true);
                base.StandardExit();
                return true;
            }

            public static readonly InteractionDefinition Singleton = new Buy_Food.Definition();

            private sealed class Definition : InteractionDefinition<Sim, FVShoppingRegister, FVShoppingRegister.Buy_Food>
            {
                protected override bool Test(Sim a, FVShoppingRegister target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        // no autonomously buying from our own tender
                        if (a.IsInActiveHousehold)
                        {
                            return false;
                        }

                        Sim tender = SimDescription.GetCreatedSim(target.mTendingSimId);

                        if (tender != null && tender.Household == a.Household)
                        {
                            return false;
                        }
                    }

                    return target.InteractionTestAvailability();
                }

                protected override string GetInteractionName(Sim actor, FVShoppingRegister target, InteractionObjectPair iop)
                {
                    return FVShoppingRegister.LocalizeString("BuyFood", new object[0]);
                }
            }
        }

		/// <summary>
		/// Shared buy flow: it routes to slot 2, plays the shopping loop while mBuyingSimId is set,
		/// then calls the subclass PostAnimation. Its definition filters only autonomous
		/// own-household buyers, with no mood or availability check.
		/// </summary>
		public abstract class BuyWithRegister : Interaction<Sim, FVShoppingRegister>
		{
			public class DefinitionBase<T> : InteractionDefinition<Sim, FVShoppingRegister, T> where T : BuyWithRegister, new()
			{
                /// <summary>
                /// For autonomous use, sims of the active household and sims who share the tender's
                /// household are refused.
                /// </summary>
                protected override bool Test(Sim a, FVShoppingRegister target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        // no autonomously buying from our own tender
                        if (a.IsInActiveHousehold)
                        {
                            return false;
                        }

                        Sim tender = SimDescription.GetCreatedSim(target.mTendingSimId);

                        if (tender != null && tender.Household == a.Household)
                        {
                            return false;
                        }
                    }

                    return true;
                }
			}

			public abstract void PostAnimation();

			protected override bool Run()
			{
				if(!this.Actor.RouteToSlot(this.Target, Slot.RoutingSlot_2))
				{
					return false;
				}

                // An autonomous run that is not already an AutonomousBuy is redirected by pushing
                // AutonomousBuy and returning false before any entry or animation.
                if (this.Autonomous && !(this.Actor.CurrentInteraction is AutonomousBuy) )
                {
                    InteractionInstance interactionInstance = FVShoppingRegister.AutonomousBuy.AutonomousBuySingleton.CreateInstance(this.Target, this.Actor, this.Actor.InheritedPriority(), base.Autonomous, base.CancellableByPlayer);
                    this.Actor.InteractionQueue.PushAsContinuation(interactionInstance, false);
                    return false;
                }

				base.StandardEntry();
				base.BeginCommodityUpdates();
                // When the current interaction is CancelConsignedItems, the shopping loop and
                // purchase state are skipped and PostAnimation runs directly.
                if (!(this.Actor.CurrentInteraction is FruitVeggieStand.CancelConsignedItems))
                {
                    base.EnterStateMachine("fruitveggiestand_store", "ShopStart", "y", "FruitVeggieStand");
                    this.mCurrentStateMachine.RequestState(true, "y", "shopLoop");
                    this.Target.mBuyingSimId = this.Actor.SimDescription.SimDescriptionId;

                    DoLoop(ExitReason.Default, ShopLoopDelegate, this.mCurrentStateMachine);
                    this.mCurrentStateMachine.RequestState(true, "y", "Purchase");
                }
				PostAnimation();
				// Cleared only after PostAnimation, so the tender can still see a buyer while the
				// dialog or autonomous purchase runs.
				this.Target.mBuyingSimId = 0uL;
				base.EndCommodityUpdates(true);
				base.StandardExit();
				return true;
			}

            private void ShopLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (this.Target.CheckForMotiveFailure(this.Actor))
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                if (loopData.mLifeTime > FruitVeggieStand.kShoppingTime)
                {
                    this.Actor.AddExitReason(ExitReason.DefaultTimeout);
                }
            }
		}


		public class BuyItemsWithRegister : BuyWithRegister
		{
			[DoesntRequireTuning]
			public class BuyItemsDefinition : BuyWithRegister.DefinitionBase<BuyItemsWithRegister>
			{
				protected override string GetInteractionName(Sim actor, FVShoppingRegister target, InteractionObjectPair iop)
				{
					return LocalizeString("Buy", new object[0]);
				}
			}

			public static readonly BuyItemsDefinition BuyItemsSingleton = new BuyItemsDefinition();

			/// <summary>
			/// Autonomous runs and sims outside the active household are handed to AutonomousBuy;
			/// only an active-household sim acting on player command gets the shopping dialog.
			/// </summary>
			public override void PostAnimation()
			{
                if (this.Autonomous || false == this.Actor.IsInActiveHousehold)
                {
                    InteractionInstance interactionInstance = FVShoppingRegister.AutonomousBuy.AutonomousBuySingleton.CreateInstance(this.Target, this.Actor, this.Actor.InheritedPriority(), base.Autonomous, base.CancellableByPlayer);
                    this.Actor.InteractionQueue.PushAsContinuation(interactionInstance, false);
                }
                else
                {
				    this.Target.ShowShoppingDialog(this.Actor);
                }
			}
		}

		public class AutonomousBuy : BuyWithRegister
		{
			[DoesntRequireTuning]
			public class AutonomousBuyDefinition : BuyWithRegister.DefinitionBase<AutonomousBuy>
			{
				protected override string GetInteractionName(Sim actor, FVShoppingRegister target, InteractionObjectPair iop)
				{
					return LocalizeString("Buy", new object[0]);
				}
			}

			public static readonly AutonomousBuyDefinition AutonomousBuySingleton = new AutonomousBuyDefinition();

			/// <summary>
			/// Runs the random purchase and consignment pass for the sim that just finished the
			/// shopping loop.
			/// </summary>
			public override void PostAnimation()
			{
				this.Target.AutonomousBuyItem(this.Actor);
			}
		}
		#endregion



		#region Interactions

        
        #region TendRegister


		/// <summary>
		/// Keeps a sim behind the counter. While a customer is present, the loop plays "Sell" or
		/// "Stock" and resumes tending, and mTendingSimId stays set until TendExit has played.
		/// </summary>
		private sealed class TendRegister : Interaction<Sim, FVShoppingRegister>
		{

			[TunableComment("Range:  1-x  Description:  Time in Sim minutes sim will stand behind counter playing randomd idle loop")]
			[Tunable]
			private static int kSimMinBehindRegister = 600;

			public static readonly InteractionDefinition Singleton = new TendRegister.Definition();

			private sealed class Definition : InteractionDefinition<Sim, FVShoppingRegister, FVShoppingRegister.TendRegister>
			{
                #region Overrides

                protected override bool Test(Sim a, FVShoppingRegister target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Only one tender at a time: any nonzero tending id greys this out with the
					// CantTend tooltip.
					if(target.mTendingSimId != 0ul)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("CantTend", new object[0]));
						return false;
					}

					if(target.CheckForMotiveFailure(a))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", new object[]
						{
							a
						}));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, FVShoppingRegister target, InteractionObjectPair iop)
				{
					return LocalizeString("TendRegister", new object[0]);
				}
                #endregion
            }

			protected override bool Run()
			{
				if(!this.Actor.RouteToSlot(this.Target, Slot.RoutingSlot_1))
				{
					return false;
				}

				// The id is set before StandardEntry, right after routing succeeds, so other sims'
				// tests see the counter as taken.
				this.Target.mTendingSimId = this.Actor.SimDescription.SimDescriptionId;
				base.StandardEntry();
				base.BeginCommodityUpdates();

				this.mTimeToExitBehindTend = kSimMinBehindRegister;


				base.EnterStateMachine("fruitveggiestand_store", "TendStart", "x", "FruitVeggieStand");

				// Attaches an apple prop to the state machine as "FruitProp" when it can be
				// created; tending continues without it otherwise.
				FoodProp fruitProp = FoodProp.Create("apple");
				if(fruitProp != null)
				{
					fruitProp.ActorsUsingMe.Add(this.Actor);
					fruitProp.SetGeometryState("plantHarvest");
					base.mCurrentStateMachine.SetActor("FruitProp", fruitProp);
				}

				bool flag = true;
				while(flag)
				{
					base.AnimateSim("TendLoop");
					DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.LoopCallback), null);
					// DefaultTimeout here means a customer appeared, so the reasons are cleared
					// and tending continues after the reaction. Any exit without that flag ends
					// the loop. A buyer takes precedence over a browser.
					if((this.Actor.ExitReason & ExitReason.DefaultTimeout) != 0)
					{
						this.Actor.ClearExitReasons();
						if(this.Target.mBuyingSimId != 0ul)
						{
							base.AnimateSim("Sell");
						}
						else if(this.Target.mBrowsingSimId != 0ul)
						{
							base.AnimateSim("Stock");
						}
					}
					else
					{
						flag = false;
					}
				}

				base.AnimateSim("TendExit");
				base.EndCommodityUpdates(true);
				base.StandardExit();
				// Cleared last, after the exit animation, so no second sim can start tending
				// during the exit.
				this.Target.mTendingSimId = 0uL;
				return true;
			}


            #region Loop Callback

            /// <summary>
            /// Checked on each loop tick. Motive failure sets Finished and returns at once;
            /// otherwise timeout, customer and schedule checks can each add a reason. If both
            /// MaxTimeout and DefaultTimeout are set, the DefaultTimeout branch in Run clears both
            /// and keeps tending.
            /// </summary>
            private void LoopCallback(StateMachineClient smc, InteractionInstance.LoopData ld)
			{
				if(this.Target.CheckForMotiveFailure(this.Actor))
				{
					this.Actor.AddExitReason(ExitReason.Finished);
					return;
				}

				// Only autonomous tenders leave after kSimMinBehindRegister minutes (600 as
				// tuned); a player-directed tender stays until cancelled.
				if(this.Autonomous && ld.mLifeTime >= mTimeToExitBehindTend)
				{
					this.Actor.AddExitReason(ExitReason.MaxTimeout);
				}

				if(this.Target.mBuyingSimId != 0ul || this.Target.mBrowsingSimId != 0ul)
				{
					this.Actor.AddExitReason(ExitReason.DefaultTimeout);
				}

				// A queued carpool or school trip adds exit reasons that lack DefaultTimeout, so
				// Run ends tending for them.
				if(this.Actor.InteractionQueue.HasInteractionOfType(typeof(CarpoolManager.GetInCarpool)) || this.Actor.InteractionQueue.HasInteractionOfType(typeof(GoToSchoolInRabbitHole)))
				{
					this.Actor.AddExitReason(ExitReason.MoveToVehicle | ExitReason.DefaultDeath | ExitReason.CancelledByCareer);
				}

				// Zeroing the Stock motive on every tick keeps that motive empty for as long as
				// the sim tends.
				this.Actor.Motives.SetValue(CommodityKind.Stock, 0.0f);
			}

            #endregion
			private float mTimeToExitBehindTend;
		}
        #endregion

        #region ShooTender
		/// <summary>
		/// Lets another sim walk up to the tender and cancel the tender's TendRegister, which frees
		/// the counter for someone else.
		/// </summary>
		private sealed class ShooTender : Interaction<Sim, FVShoppingRegister>
		{
			public static readonly InteractionDefinition Singleton = new ShooTender.Definition();

			private sealed class Definition : InteractionDefinition<Sim, FVShoppingRegister, FVShoppingRegister.ShooTender>
			{
                #region Overrides
				protected override bool Test(Sim a, FVShoppingRegister target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Hidden when nobody tends or when the actor is the tender itself.
					if(target.mTendingSimId == 0uL || a.SimDescription.SimDescriptionId == target.mTendingSimId)
					{
						return false;
					}

					if(target.CheckForMotiveFailure(a))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", new object[]
						{
							a
						}));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, FVShoppingRegister target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Store/Objects/FruitVeggieStandClassic:ShooTender", new object[0]);
				}
				#endregion
			}

			protected override bool Run()
			{
				Sim tender = SimDescription.GetCreatedSim(this.Target.mTendingSimId);
				if(tender == null)
				{
					return false;
				}


				// Gets within 1.5 of the tender and turns to face it before acting.
				this.Actor.RouteToObjectRadius(tender, 1.5f);
				this.Actor.RouteTurnToFace(tender.Position);


				// The state is checked again after the walk, because the tender may have left or a
				// buyer may have arrived during routing; in either case nothing is cancelled.
				if(this.Target.mTendingSimId == 0uL || this.Target.mBuyingSimId != 0uL)
				{
					return false;
				}
				tender.InteractionQueue.CancelAllInteractionsByType(FVShoppingRegister.TendRegister.Singleton);


				// Returns false on every path, including after a successful cancel.
				return false;
			}
		}
        #endregion
		#endregion

		/// <summary>
		/// Always reports the stand as open, so the Closed tooltip in Browse never shows.
		/// </summary>
		public bool InteractionTestAvailability()
		{
			return true;
		}

		public static bool TestIfSocialValid(Sim actor, Sim target)
		{
			return true;
		}

		/// <summary>
		/// Opens the shopping dialog directly, with no routing, animation or autonomy filter.
		/// </summary>
		private sealed class DEBUG_BUY : ImmediateInteraction<Sim, FVShoppingRegister>
        {
            protected override bool Run()
            {
                this.Target.ShowShoppingDialog(this.Actor);
                return true;
            }

            public static readonly InteractionDefinition Singleton = new DEBUG_BUY.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, FVShoppingRegister, FVShoppingRegister.DEBUG_BUY>
            {
                protected override string GetInteractionName(Sim a, FVShoppingRegister target, InteractionObjectPair interaction)
                {
                    return "DEBUG_BUY";
                }

                protected override bool Test(Sim a, FVShoppingRegister target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Runs the random purchase and consignment pass directly for the actor, so the
        /// owner-household refusal inside AutonomousBuyItem still applies.
        /// </summary>
        private sealed class DEBUG_AUTOBUY : ImmediateInteraction<Sim, FVShoppingRegister>
        {
            protected override bool Run()
            {
                this.Target.AutonomousBuyItem(this.Actor);
                return true;
            }

            public static readonly InteractionDefinition Singleton = new DEBUG_AUTOBUY.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, FVShoppingRegister, FVShoppingRegister.DEBUG_AUTOBUY>
            {
                protected override string GetInteractionName(Sim a, FVShoppingRegister target, InteractionObjectPair interaction)
                {
                    return "DEBUG_AUTOBUY";
                }

                protected override bool Test(Sim a, FVShoppingRegister target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
	}
}
