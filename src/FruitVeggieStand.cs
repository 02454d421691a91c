/*
 * Runs a stand that sells generated stock and also takes items consigned by the player's
 * household. Catalog entries come from the Register data's Consignment table plus every
 * ingredient. ItemDictionary loads them on first use, restocks the shelf up to
 * kNumberOfObjectsForSale FruitVeggieStandObjectData entries, and builds the store list;
 * CreateObjectCallBack then hands each buyer a copy of the shelf object. Consigned items pass
 * through CreateSellableObjectsList and OnConsignedItem into mConsignedObjects and
 * mConsignAttempts. The daily alarm at kTimeOfSale settles them, and OnPreReturnHome returns them
 * to inventories. Startup must be paired with Shutdown so the alarm and the PreReturnHome handler
 * are released.
 */
namespace Sims3.Store.Objects
{
	using System.Collections.Generic;
	using Gameplay;
	using Gameplay.ActorSystems;
	using Gameplay.Abstracts;
	using Gameplay.Actors;
	using Gameplay.Autonomy;
	using Gameplay.CAS;
	using Gameplay.Careers;
	using Gameplay.Core;
	using Gameplay.EventSystem;
	using Gameplay.Interactions;
	using Gameplay.Interfaces;
	using Gameplay.Objects;
	using static Gameplay.Objects.Book;
	using static Gameplay.Objects.BookData;
	using Gameplay.Objects.FoodObjects;
	using Gameplay.Objects.Gardening;
	using Gameplay.Skills;
	using Gameplay.SimIFace;
	using Gameplay.Utilities;
	using SimIFace;
	using SimIFace.CAS;
	using SimIFace.Store;
	using UI;

	[RuntimeExport]
	public class FruitVeggieStand : FVShoppingRegister, IConsignmentRegister, IShoppingRegister
	{
		[PersistableAttribute(false)]
		public class FruitVeggieStandData : IWeightable
		{
			public string mObjectName;
			private ProductVersion mProductVersion;
			/// <summary>
			/// Comma-split "Parameters" column; book rows read index 0 as the book type and index 1
			/// as the section, so they need at least two values.
			/// </summary>
			private string[] mParameters;
			/// <summary>
			/// Identity used by ItemDictionary to avoid stocking an entry that is already on the
			/// shelf.
			/// </summary>
			private int mGuid;
			private float mWeight;
			/// <summary>
			/// Age flags and optional skill that GetValidSeller requires of a seller.
			/// </summary>
			private CASAgeGenderFlags mSellerAge;
			private SkillNames mSellerSkill;
			/// <summary>
			/// Multipliers on the created object's Value; GetValue draws a price between value
			/// times minimum and value times maximum.
			/// </summary>
			private float mSellPriceMinimum;
			private float mSellPriceMaximum;
			/// <summary>
			/// Bounds for how many daily appreciate/depreciate updates CreateObject applies before
			/// the item is shelved.
			/// </summary>
			private int mDepreciationAgeMinimum;
			private int mDepreciationAgeMaximum;
			/// <summary>
			/// Read from an integer column and exposed as a float through Lifespan.
			/// </summary>
			private float mLifespan;
			/// <summary>
			/// Set only by the ingredient constructor; rows built from XML leave it null.
			/// </summary>
			public IngredientData mId;
			public int Guid
			{
				get { return mGuid; }
			}

			public float Weight
			{
				get { return mWeight; }
			}

			public float Lifespan
			{
				get { return mLifespan; }
			}

			/// <summary>
			/// Builds an entry from one Consignment row. A ProductVersion or SellerSkill that fails
			/// to parse falls back to BaseGame or None.
			/// </summary>
			public FruitVeggieStandData(XmlDbRow data)
			{
				mObjectName = data.GetString("Object");
				ParserFunctions.TryParseEnum<ProductVersion>(data.GetString("ProductVersion"), out mProductVersion,
					ProductVersion.BaseGame);
				mWeight = data.GetFloat("Weight");
				string parameters = data.GetString("Parameters");
				mParameters = parameters.Split(',');
				// Two rows with the same object name and the same raw parameter string get the
				// same Guid.
				mGuid = mObjectName.GetHashCode() ^ parameters.GetHashCode();
				ParserFunctions.TryParseEnum<SkillNames>(data.GetString("SellerSkill"), out mSellerSkill, SkillNames.None);
				mSellerAge = ParserFunctions.ParseAllowableAges(data, "SellerAge");
				mSellPriceMinimum = data.GetFloat("SellPriceMinimum");
				mSellPriceMaximum = data.GetFloat("SellPriceMaximum");
				mDepreciationAgeMinimum = data.GetInt("DepreciationAgeMinimum");
				mDepreciationAgeMaximum = data.GetInt("DepreciationAgeMaximum");
				mLifespan = data.GetInt("Lifespan");
			}

			/// <summary>
			/// Builds an entry for one ingredient with fixed tuning: weight 1, price 1.25 to 1.75
			/// times value, 0 to 5 aging updates, and any age from teen up as seller. Every
			/// ingredient entry shares one Guid, the hash of "Ingredient".
			/// </summary>
			public FruitVeggieStandData(IngredientData id)
			{
				mObjectName = "Ingredient";
				mProductVersion = ProductVersion.BaseGame;
				mWeight = 1;
				mGuid = mObjectName.GetHashCode();
				mSellerSkill = SkillNames.None;
				mSellerAge = CASAgeGenderFlags.Teen | CASAgeGenderFlags.Adult | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Elder;
				mSellPriceMinimum = 1.25f;
				mSellPriceMaximum = 1.75f;
				mDepreciationAgeMinimum = 0;
				mDepreciationAgeMaximum = 5;
				mLifespan = 3;
				mId = id;
			}

			/// <summary>
			/// Returns null when CreateObjectInitParameters rejects the entry, and
			/// FruitVeggieStandObjectData.Create then drops it. Otherwise the object is created out
			/// of the world and pre-aged.
			/// </summary>
			public IGameObject CreateObject()
			{
				Simulator.ObjectInitParameters initParameters;
				if (!CreateObjectInitParameters(out initParameters))
				{
					return null;
				}
				IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld(mObjectName, mProductVersion, null, initParameters);
				// The random count runs that many daily value updates, so ingredients can arrive
				// with from zero to five days of appreciation or depreciation already applied.
				int depreciationAmount = RandomUtil.GetInt(mDepreciationAgeMinimum, mDepreciationAgeMaximum);
				for (int i = 0; i < depreciationAmount; i++)
				{
					obj.AppreciateDepreciateDailyUpdate();
				}
				return obj;
			}

			/// <summary>
			/// Only two kinds of entry produce init parameters: produce ingredients and the listed
			/// book names whose section mentions Cook or Garden. Any other object name or section
			/// returns false, so that entry never reaches the shelf.
			/// </summary>
			private bool CreateObjectInitParameters(out Simulator.ObjectInitParameters initParameters)
			{
				initParameters = null;
				BookData.BookType bookType;
				switch (mObjectName)
				{
					case "Ingredient":
						// Ingredients outside the "Produce" UI tab are rejected; accepted ones are
						// always created at Excellent quality.
						if (mId.UiTab == "Produce")
						{
							initParameters = new IngredientInitParameters(mId, Quality.Excellent, false, mId.IsMushrooms,
								PlayerDisclosure.Default);
							return true;
						}
						break;
					case "BookGeneral":
					case "BookToddler":
					case "BookSkill":
					case "BookRecipe":
					case "BookFishing":
						// An unparsable book type falls back to General rather than rejecting the
						// row.
						ParserFunctions.TryParseEnum<BookData.BookType>(mParameters[0], out bookType, BookData.BookType.General);
						string section = mParameters[1];
						if (section.Contains("Cook") || section.Contains("Garden"))
						{
							initParameters = new BookObjectInitParameters(bookType, section);
							return true;
						}
						break;
				}
				return false;
			}

			/// <summary>
			/// Picks a random sim on the lot from outside the active household whose age is in
			/// mSellerAge and who has mSellerSkill when one is set. Returns null when nobody
			/// qualifies.
			/// </summary>
			private Sim GetValidSeller()
			{
				List<Sim> possibleSellers = new List<Sim>();
				foreach (Sim actor in LotManager.Actors)
				{
					if (actor.IsInActiveHousehold)
					{
						continue;
					}
					// A zero bitwise AND means the sim's age is not among the allowed flags.
					if ((mSellerAge & actor.SimDescription.Age) == 0)
					{
						continue;
					}
					if ((mSellerSkill == SkillNames.None) || (actor.SkillManager.HasElement(mSellerSkill)))
					{
						possibleSellers.Add(actor);
					}
				}
				if (possibleSellers.Count > 0)
				{
					return RandomUtil.GetRandomObjectFromList(possibleSellers);
				}
				return null;
			}

			/// <summary>
			/// Example: with Value 20 and multipliers 1.25 to 1.75, the Gaussian draw lies in 25 to
			/// 35. A draw of 31.6 truncates to 31 and GetRoundedValue makes it 29.
			/// </summary>
			public int GetValue(IGameObject obj)
			{
				int value = (int)RandomUtil.RandomFloatGaussianDistribution(obj.Value*mSellPriceMinimum,
					obj.Value*mSellPriceMaximum);
				return GetRoundedValue(value);
			}

			/// <summary>
			/// Rounds to the nearest ten and subtracts one, with a floor of 9. Example: 47 gives
			/// 4.7, then 5, then 49; 3 gives 0.3, then 0, then -1, then 9. Math.Round rounds halves
			/// to even, so 45 gives 4.5, then 4, then 39.
			/// </summary>
			public static int GetRoundedValue(int value)
			{
				value = ((int)(System.Math.Round(value/10f, 0))*10) - 1;
				return (System.Math.Max(9, value));
			}
		}

		[Persistable]
		public class FruitVeggieStandObjectData
		{
			/// <summary>
			/// Kept with interactions disabled while it sits on the shelf; OnBoughtItem enables
			/// them on the buyer's copy.
			/// </summary>
			public IGameObject mObject;

			private int mSaleCost;

			private DateAndTime mExpirationTime;

			private int mDataGuid;

			/// <summary>
			/// Passed to the store UI as the purchase limit; new slots start at 10.
			/// </summary>
			public int mQuantity;

			public int DataGuid
			{
				get
				{
					return mDataGuid;
				}
			}

			public ObjectGuid ObjectId
			{
				get
				{
					return mObject.ObjectId;
				}
			}

			public bool IsExpired
			{
				get
				{
					return (SimClock.CurrentTime() > mExpirationTime);
				}
			}

			private FruitVeggieStandObjectData()
			{
			}

			/// <summary>
			/// If CreateObject returns null, price and expiry stay unset, which is why callers go
			/// through Create.
			/// </summary>
			public FruitVeggieStandObjectData(FruitVeggieStandData data)
			{
				mDataGuid = data.Guid;
				mObject = data.CreateObject();
				if (mObject != null)
				{
					mObject.DisableInteractions();
					mSaleCost = data.GetValue(mObject);
					// The slot expires one game day after creation, and ItemDictionary drops it on
					// its next call after that.
					mExpirationTime = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Days, 1f);
				}
				mQuantity = 10;
			}

			/// <summary>
			/// Copies a slot for a purchase. The object is duplicated with Copy(false), but price,
			/// expiry and quantity carry over unchanged.
			/// </summary>
			public FruitVeggieStandObjectData(FruitVeggieStandObjectData data)
			{
				mDataGuid = data.mDataGuid;
				mObject = data.mObject.Copy(false);
				mSaleCost = data.mSaleCost;
				mExpirationTime = data.mExpirationTime;
				mQuantity = data.mQuantity;
				mObject.DisableInteractions();
			}

			/// <summary>
			/// Returns null instead of a slot without an object, so the shelf never holds an empty
			/// entry.
			/// </summary>
			public static FruitVeggieStandObjectData Create(FruitVeggieStandData data)
			{
				FruitVeggieStandObjectData newObjectData = new FruitVeggieStandObjectData(data);
				if (newObjectData.mObject == null)
				{
					return null;
				}
				return newObjectData;
			}

			public void Destroy()
			{
				mObject.Destroy();
			}

			public string GetLocalizedName()
			{
				return this.mObject.GetLocalizedName();
			}
			public ThumbnailKey GetThumbnailKey()
			{
				return this.mObject.GetThumbnailKey();
			}

			/// <summary>
			/// The object's id string links the store UI row back to this slot.
			/// </summary>
			public string GetStoreUiItemId()
			{
				return mObject.ObjectId.ToString();
			}

			public int GetValue()
			{
				return mSaleCost;
			}
		}

		/// <summary>
		/// Lets a sim take back the items it has consigned at the stand.
		/// </summary>
		public class CancelConsignedItems : BuyWithRegister
		{
			#region Member Variables

			public static readonly CancelConsignedItemsDefinition Singleton = new CancelConsignedItemsDefinition();

			#endregion

			#region Overrides

			/// <summary>
			/// Lists the actor's consigned objects in the cancel dialog. Each one the player picks
			/// goes back to the sim's inventory, or to the household's shared inventory when that
			/// add fails. It then regains its interactions and leaves the consignment list.
			/// </summary>
			public override void PostAnimation()
			{
				List<ICancelSellableUIItem> itemlist = new List<ICancelSellableUIItem>();

				List<ICancelSellableUIItem> result;
				List<ConsignedObject> consignedObjects;
				// A sim with no entry in mConsignedObjects gets no dialog at all.
				if (Target.mConsignedObjects.TryGetValue(Actor.SimDescription.SimDescriptionId, out consignedObjects))
				{
					foreach (ConsignedObject obj in consignedObjects)
					{
						itemlist.Add(obj);
					}

					result = CancelConsignDialog.Show(Target.LotCurrent.Name, Actor.SimDescription.FullName,
						Actor.GetThumbnailKey(), itemlist);

					if (result != null)
					{
						foreach (ConsignedObject consignedObject in result)
						{
							IGameObject obj = consignedObject.Object;

							// The shared family inventory is the fallback when the sim's own
							// inventory refuses the object.
							if (!Actor.Inventory.TryToAdd(obj))
							{
								Actor.Household.SharedFamilyInventory.Inventory.TryToAdd(obj);
							}

							// Reverses the DisableInteractions applied in OnConsignedItem.
							obj.EnableInteractions();

							consignedObjects.Remove(consignedObject);
						}
					}
				}
			}

			#endregion

			[DoesntRequireTuning]
			public class CancelConsignedItemsDefinition : InteractionDefinition<Sim, FVShoppingRegister, CancelConsignedItems>
			{
				protected override bool Test(Sim a, FVShoppingRegister target, bool isAutonomous,
					ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, FVShoppingRegister target, InteractionObjectPair iop)
				{
					return LocalizeString("Cancel");
				}
			}
		}

		#region Attributes

		#region Tunables

		[TunableComment("Range:  0+  Description:  The number of objects for sale at any given time")]
		[Tunable]
		public static int kNumberOfObjectsForSale = 15;

		/// <summary>
		/// Paired with the X values below to build a curve in InitializeData; each X array must
		/// match its Y array.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  Array of 0+  Description:  Skill vs. Probability of sale Y values")]
		public static float[] kSaleProbabilitySkillYValues = new float[] {0.1f, 0.5f, 0.9f};

		[TunableComment("Range:  Array of 0+  Description:  Skill vs. Probability of sale X values")]
		[Tunable]
		public static float[] kSaleProbabilitySkillXValues = new float[] {0f, 3f, 5f};

		[TunableComment("Range:  0+  Description:  How much Skill affects the sale probability")]
		[Tunable]
		public static float kSaleProbabilitySkillWeight = 0.25f;

		[TunableComment("Range:  Array of 0+  Description:  Value vs. Probability of sale Y values")]
		[Tunable]
		public static float[] kSaleProbabilityValueYValues = new float[] {0.1f, 0.3f, 0.6f};

		[Tunable]
		[TunableComment("Range:  Array of 0+  Description:  Value vs. Probability of sale X values")]
		public static float[] kSaleProbabilityValueXValues = new float[] {50f, 100f, 500f};

		[TunableComment("Range:  0+  Description:  How much Value affects the sale probability")]
		[Tunable]
		public static float kSaleProbabilityValueWeight = 0.2f;

		[Tunable]
		[TunableComment("Range:  Array of 0+  Description:  Consign frequency vs. Probability of sale Y values")]
		public static float[] kSaleProbabilityFrequencyYValues = new float[] {0.7f, 0.4f, 0.1f, 0f};

		[Tunable]
		[TunableComment("Range:  Array of 0+  Description:  Consign frequency vs. Probability of sale X values")]
		public static float[] kSaleProbabilityFrequencyXValues = new float[] {0f, 3f, 5f, 6f};

		[TunableComment("Range:  0+  Description:  How much Frequency affects the sale probability")]
		[Tunable]
		public static float kSaleProbabilityFrequencyWeight = 0.2f;

		[TunableComment("Range:  Array of 0+  Description:  Age vs. Probability of sale Y values")]
		[Tunable]
		public static float[] kSaleProbabilityAgeYValues = new float[] {0.7f, 0.5f, 0.3f};

		[TunableComment("Range:  Array of 0+  Description:  Age vs. Probability of sale X values")]
		[Tunable]
		public static float[] kSaleProbabilityAgeXValues = new float[] {1f, 2f, 3f};

		[TunableComment("Range:  0+  Description:  How much Age affects the sale probability")]
		[Tunable]
		public static float kSaleProbabilityAgeWeight = 0.2f;

		[TunableComment("Range:  Array of 0+  Description:  Quality vs. Probability of sale Y values")]
		[Tunable]
		public static float[] kSaleProbabilityQualityYValues = new float[] {0.7f, 0.5f, 0.3f};

		[TunableComment("Range:  Array of 0+  Description:  Quality vs. Probability of sale X values")]
		[Tunable]
		public static float[] kSaleProbabilityQualityXValues = new float[] {0.8f, 0.5f, 0.05f};

		[TunableComment("Range:  0+  Description:  How much Quality affects the sale probability")]
		[Tunable]
		public static float kSaleProbabilityQualityWeight = 0.2f;

		/// <summary>
		/// The moodlets of hunger, social and comfort distress, which a sim at the stand keeps
		/// working through (FVShoppingRegister.CheckForMotiveFailure).
		/// </summary>
		public static BuffNames kHungerDistressBuff = BuffNames.Hungry;
		public static BuffNames kSocialDistressBuff = BuffNames.Lonely;
		public static BuffNames kComfortDistressBuff = BuffNames.Uncomfortable;

		/// <summary>
		/// Hour of day for the daily alarm set by Startup, OnStartup and OnPlacedInWorldHandler.
		/// </summary>
		[TunableComment("Range:  0-24  Description:  The time when the user is notified of sold/unsold consigned items")]
		[Tunable]
		public static float kTimeOfSale = 17f;

		/// <summary>
		/// Applied in OnDailyAlarm to every count in mConsignAttempts, never going below zero.
		/// </summary>
		[TunableComment(
			"Range:  0+  Description:  Every day, the number of attempts at selling an object will decrease by this amount")]
		[Tunable]
		public static float kDailyNumberOfAttemptsDecrement = 0.25f;

		/// <summary>
		/// Compared in OnConsignedItem; reaching it switches the post-shopping notification to its
		/// warning text.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0+  Description:  The number of attempts at selling an item that will trigger a TNS")]
		public static int kNumberOfAttemptsWarning = 3;

		[Tunable]
		[TunableComment("Range:  0+  Description:  How long an item will remain be consigned for")]
		public static int kConsignmentLifespan = 5;

		/// <summary>
		/// Five entries, one per day of kConsignmentLifespan.
		/// </summary>
		[TunableComment(
			"Range:  Array of 0+  Length:  kConsignmentLifespan  Description:  For every day in consignment, the normal sale price relative to the object's value")]
		[Tunable]
		public static float[] kConsignmentPrices = new float[] {2f, 1.7f, 1.3f, 1.1f, 1f};

		[Tunable]
		[TunableComment("Range:  0+  Description:  The maximum number of bullet points when showing top selling items")]
		public static int kNumberOfTopSellingItems = 3;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The minimum quality necessary to receive positive feedback")]
		public static float kQualityMinimumThreshold = 0.6f;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The chance of getting a positive feedback at the minimum quality required")]
		public static float kQualityMinimumChanceOfPositiveFeedback = 0.05f;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The chance of getting a positive feedback at the maximum quality level")]
		public static float kQualityMaximumChanceOfPositiveFeedback = 0.2f;

		[Tunable]
		[TunableComment("Range:  Array of 0+  Description:  Quality vs. Reputation X values (Quality)")]
		public static float[] kQualityVsReputationXValues = new float[] {0f, 0.2f, 0.5f, 0.8f, 0.9f};

		[Tunable]
		[TunableComment("Range:  Array of floats  Description:  Quality vs. Reputation Y values (Reputation)")]
		public static float[] kQualityVsReputationYValues = new float[] {-20f, -10f, 0f, 15f, 30f};

		[TunableComment("Range:  0+  Description:  Reputation bonus when receiving a positive feedback mention")]
		[Tunable]
		public static float kReputationBonusForPositiveFeedback = 25f;

		[Tunable]
		[TunableComment("Range:  Array of 0+  Description:  Store Fee vs. Reputation X value (Reputation)")]
		public static float[] kReputationVsStoreFeeXValues = new float[] {2000f, 5000f, 15000f};

		[TunableComment("Range:  Array of 0+  Description:  Store Fee vs. Reputation Y values (Store Fee)")]
		[Tunable]
		public static float[] kReputationVsStoreFeeYValues = new float[] {0.15f, 0.1f, 0.05f};

		[Tunable]
		[TunableComment(
			"Range:  0+  Description:  The sale chance multiplier for Sims with the Reputation lifetime opportunity")]
		public static float kReputationOpportunitySaleMultiplier = 1.15f;

		[TunableComment(
			"Range:  0+  Description:  The reputation gain multiplier for Sims with the Sell X Items lifetime opportunity")]
		[Tunable]
		public static float kSellXItemsOpportunityReputationGainMultiplier = 1.15f;

		[TunableComment(
			"Range:  0+  Description:  The consignment fee multiplier for Sims with the Make X Simoleons lifetime opportunity")]
		[Tunable]
		public static float kMakeXSimoleonsOpportunityConsignmentFeeMultiplier = 0.85f;

		[TunableComment("Range:  0+  Description:  The price/value threshold that triggers the Made Good Sale buff")]
		[Tunable]
		public static float kMadeGoodSaleThreshold = 1.2f;

		/// <summary>
		/// Used with kGotRippedOffThreshold in OnBoughtItem on the ratio of price paid to the
		/// object's value.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0+  Description:  The price value threshold that triggers the Got Good Deal or Feeling Cheap buff")]
		public static float kGotGoodDealThreshold = 0.8f;

		[Tunable]
		[TunableComment("Range:  0+  Description:  The price value threshold that triggers the Got Ripped Off buff")]
		public static float kGotRippedOffThreshold = 1.2f;

		[TunableComment(
			"Range:  0+  Description:  The linear modifier for the Got Good Deal and Got Ripped Off thresholds for Frugal Sims")]
		[Tunable]
		public static float kFrugalThresholdModifier = 0.1f;

		/// <summary>
		/// Caps how many of the active household's consigned items ItemDictionary lists, after
		/// shuffling them.
		/// </summary>
		[Tunable]
		[TunableComment(
			"Range:  0+  Description:  The maximum number of user consigned item displayed in the sell list")]
		public static int kMaximumNumberOfPlayerItemsDisplayed = 5;

		[TunableComment("Shopping Loop time")]
		[Tunable]
		public static float kShoppingTime = 5f;

		/// <summary>
		/// Multiplies shelf prices in ItemDictionary when the shopper's skill-based career matches
		/// one fixed guid.
		/// </summary>
		[TunableComment("Self Employed Gardner Discount")]
		[Tunable]
		public static float kSelfEmployedGardnerDiscount = 0.75f;

		[Tunable]
		[TunableComment("Floats:  Self Employed Gardner Career Bump")]
		public static float kSelfEmployedGardnerCareerBump = 30f;

		[Tunable]
		[TunableComment("Floats:  Self Employed Gardner Career Experience Bump")]
		public static float kSelfEmployedGardnerExperienceBump = 10f;

		[Tunable]
		[TunableComment("Range:  Array of floats  Description:  Self Employed Gardner Item Purchase Bonus")]
		public static float[] kSelfEmployedGardnerPurchaseBonus =
			new float[] {10f, 15f, 20f, 25f, 30f, 35f, 40f, 45f, 50f, 55f};

		[Tunable]
		[TunableComment("Purchased item LTR Boost")]
		public static float kPurchasedItemLTRBoost = 20f;

		/// <summary>
		/// Applied after the discount when the tending sim is Ambitious.
		/// </summary>
		[Tunable]
		[TunableComment("Ambitious sim: funds boost %")]
		public static float kAmbitiousSimFundsBoost = 1.2f;

		[TunableComment("Ambitious sim: LTR boost %")]
		[Tunable]
		public static float kAmbitiousSimLTRBoost = 1.3f;

		[TunableComment("Ambitious sim: mood boost")]
		[Tunable]
		public static int kAmbitiousSimMoodBoost = 50;

		#endregion

		/// <summary>
		/// Catalog of stockable entries; filled on the first ItemDictionary call that finds it
		/// empty.
		/// </summary>
		public List<FruitVeggieStandData> mData = new List<FruitVeggieStandData>();

		/// <summary>
		/// Evaluates to "Store/Objects/FruitVeggieStand": Substring(6) drops "Sims3.", and the dots
		/// become slashes.
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/FruitVeggieStand";


		public const string kStateMachineName = "fruitveggiestand_store";

		public const string kBaseRegisterStringPath = "Gameplay/Objects/Register/ShoppingRegister:";

		/// <summary>
		/// Guards InitializeData so the static curves are built once per instance unless OnStartup
		/// clears it.
		/// </summary>
		private bool mDataInitialized;


		/// <summary>
		/// Daily alarm handle; each place that sets it must be matched by a RemoveAlarm in
		/// Shutdown, OnPlacedInWorldHandler or Destroy.
		/// </summary>
		private AlarmHandle mDailyAlarm;
		/// <summary>
		/// Set by OnConsignedItem and cleared by ShoppingCompleted, so one notification covers a
		/// whole batch of consignments.
		/// </summary>
		private bool mItemsWereConsigned;
		private bool mShouldShowAttemptsWarning;
		/// <summary>
		/// Decides whether OnStartup registers the alarm at once or waits for the placement event.
		/// </summary>
		private bool mWasPlacedInWorld;

		#endregion

		#region General Methods

		/// <summary>
		/// Prefixes names with sLocalizationKey, so "Cancel" is looked up as
		/// "Store/Objects/FruitVeggieStand:Cancel".
		/// </summary>
		private static new string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Builds the static sale-chance, reputation and store-fee curves from the tunable arrays.
		/// The curves are shared by all instances but rebuilt by each instance's first call.
		/// </summary>
		private void InitializeData()
		{
			if (!this.mDataInitialized)
			{
				sSkillVsSaleChanceCurve = new Curve(kSaleProbabilityFrequencyXValues, kSaleProbabilityFrequencyYValues);
				sValueVsSaleChanceCurve = new Curve(kSaleProbabilityValueXValues, kSaleProbabilityValueYValues);
				sFrequencyVsSaleChanceCurve = new Curve(kSaleProbabilityFrequencyXValues, kSaleProbabilityFrequencyYValues);
				sAgeVsSaleChanceCurve = new Curve(kSaleProbabilityAgeXValues, kSaleProbabilityAgeYValues);
				sQualityVsSaleChanceCurve = new Curve(kSaleProbabilityQualityXValues, kSaleProbabilityQualityYValues);

				sQualityVsReputationCurve = new Curve(kQualityVsReputationXValues, kQualityVsReputationYValues);
				sReputationVsStoreFeeCurve = new Curve(kReputationVsStoreFeeXValues, kReputationVsStoreFeeYValues);
				mDataInitialized = true;
			}
		}

		/// <summary>
		/// Adds only rows whose RequiredProductVersion parses and is installed; a row that fails to
		/// parse is skipped, not defaulted.
		/// </summary>
		public void ParseData(XmlDbTable shopListData)
		{
			ProductVersion productVersion;
			foreach (XmlDbRow row in shopListData.Rows)
			{
				if (ParserFunctions.TryParseEnum(row.GetString("RequiredProductVersion"), out productVersion,
					ProductVersion.BaseGame) && GameUtils.IsInstalled(productVersion))
				{
					mData.Add(new FruitVeggieStandData(row));
				}
			}
			InitializeData();
		}

		/// <summary>
		/// Appends one entry per ingredient; CreateObjectInitParameters later rejects all but
		/// produce.
		/// </summary>
		public void ParseIngredientData()
		{
			foreach (IngredientData data in IngredientData.IngredientDataList)
			{
				mData.Add(new FruitVeggieStandData(data));
			}
			InitializeData();
		}


		/// <summary>
		/// Calls to this method are removed at compile time unless EA_DEBUG or EA_DEBUGRELEASE is
		/// defined.
		/// </summary>
		[System.Diagnostics.Conditional("EA_DEBUGRELEASE"), System.Diagnostics.Conditional("EA_DEBUG")]
		private void UpdateData()
		{
				InitializeData();
		}

		public override RegisterType GetRegisterType
		{
			get { return (RegisterType)145372705u; }
		}

		public override float PercentModifier
		{
			get { return 0f; }
		}

		#region IConsignmentRegister

		/// <summary>
		/// Registers the daily alarm and the PreReturnHome handler; Shutdown undoes both.
		/// </summary>
		public void Startup()
		{
			mDailyAlarm = AlarmManager.Global.AddAlarmDay(kTimeOfSale, DaysOfTheWeek.All, OnDailyAlarm, LocalizeString("ConsignmentDailyAlarm"),
				AlarmType.NeverPersisted, null);
			GameStates.PreReturnHome += OnPreReturnHome;
		}

		public void Shutdown()
		{
			AlarmManager.Global.RemoveAlarm(mDailyAlarm);
			GameStates.PreReturnHome -= OnPreReturnHome;
		}

		#endregion

		#region FVShoppingRegister Overwrittens

		/// <summary>
		/// Rebuilds the curves when the shared skill curve is still null and adds the Cancel
		/// interaction. It then sets up the alarm either now or on placement.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();

			AddInteraction(Cancel.Singleton);

			if (sSkillVsSaleChanceCurve == null)
			{
				mDataInitialized = false;
				InitializeData();
			}

			// The handler is removed before it is added so that repeated startups never subscribe
			// it twice.
			if (!mWasPlacedInWorld)
			{
				World.OnObjectPlacedInLotEventHandler -= OnPlacedInWorldHandler;
				World.OnObjectPlacedInLotEventHandler += OnPlacedInWorldHandler;
			}
			else
			{
				mDailyAlarm = AlarmManager.Global.AddAlarmDay(kTimeOfSale, DaysOfTheWeek.All, OnDailyAlarm,
					LocalizeString("ConsignmentDailyAlarm"), AlarmType.NeverPersisted, null);
			}
		}

		/// <summary>
		/// Fires for every object placed on a lot and acts only when the placed object is this
		/// stand. Then it marks the stand as placed, unsubscribes, and replaces any earlier alarm
		/// with a fresh one.
		/// </summary>
		private void OnPlacedInWorldHandler(object sender, System.EventArgs e)
		{
			World.OnObjectPlacedInLotEventArgs eventArgs = e as World.OnObjectPlacedInLotEventArgs;
			GameObject obj = GameObject.GetObject(eventArgs.ObjectId);
			if (obj == this)
			{
				mWasPlacedInWorld = true;
				World.OnObjectPlacedInLotEventHandler -= OnPlacedInWorldHandler;
				AlarmManager.Global.RemoveAlarm(mDailyAlarm);
				mDailyAlarm = AlarmManager.Global.AddAlarmDay(kTimeOfSale, DaysOfTheWeek.All, OnDailyAlarm, LocalizeString("ConsignmentDailyAlarm"),
					AlarmType.NeverPersisted, null);
			}
		}

		/// <summary>
		/// Clears the tending, buying and browsing sim ids so that a reset or removed stand holds
		/// no sim.
		/// </summary>
		private void Cleanup()
		{
			mTendingSimId = 0;
			mBuyingSimId = 0;
			mBrowsingSimId = 0;
		}

		protected override void DoReset(GameObject.ResetInformation resetInformation)
		{
			Cleanup();
			base.DoReset(resetInformation);
		}

		/// <summary>
		/// Shelf objects were created out of the world and are owned only by this list, so they are
		/// destroyed here before the list is cleared.
		/// </summary>
		public override void Dispose()
		{
			Cleanup();
			if (mObjectsForSale != null)
			{
				foreach (FruitVeggieStandObjectData data in mObjectsForSale)
				{
					data.Destroy();
				}
				mObjectsForSale.Clear();
			}
			base.Dispose();
		}

		/// <summary>
		/// Unsubscribes from placement events and removes the alarm so that neither can call back
		/// into a destroyed stand.
		/// </summary>
		public override void Destroy()
		{
			Cleanup();
			World.OnObjectPlacedInLotEventHandler -= OnPlacedInWorldHandler;
			AlarmManager.Global.RemoveAlarm(mDailyAlarm);
			base.Destroy();
		}

		/// <summary>
		/// Builds the single "All" store category: the restocked shelf items, followed by up to
		/// kMaximumNumberOfPlayerItemsDisplayed items consigned by the active household.
		/// </summary>
		public override Dictionary<string, List<StoreItem>> ItemDictionary(Sim sim)
		{
			if (mObjectsForSale == null)
			{
				mObjectsForSale = new List<FruitVeggieStandObjectData>();
			}

			// The catalog loads lazily on first use. Ingredients are appended even when the
			// Consignment table is missing.
			if (mData.Count == 0)
			{
				XmlDbData xmlDbData = XmlDbData.ReadData("Register");
				XmlDbTable shopListData = null;
				xmlDbData.Tables.TryGetValue("Consignment", out shopListData);

				if (shopListData != null)
				{
					this.ParseData(shopListData);
				}
				ParseIngredientData();
			}

			int i = 0;

			// Expired entries are dropped before restocking so the shelf refills to
			// kNumberOfObjectsForSale. The removed objects are destroyed here.
			while (i < mObjectsForSale.Count)
			{
				if (mObjectsForSale[i].IsExpired)
				{
					mObjectsForSale[i].Destroy();
					mObjectsForSale.RemoveAt(i);
					continue;
				}
				i++;
			}

			// Restocking works on a copy of the catalog with shelved entries removed, so one entry
			// is not normally stocked twice.
			if (mObjectsForSale.Count < kNumberOfObjectsForSale)
			{
				List<FruitVeggieStandData> validItems = new List<FruitVeggieStandData>(mData);

				// Each shelf slot removes the first catalog entry with its Guid. Because
				// ingredients share one Guid, a shelved ingredient removes the first remaining
				// ingredient entry rather than necessarily its own.
				foreach (FruitVeggieStandObjectData objectData in mObjectsForSale)
				{
					for (i = 0; i < validItems.Count; i++)
					{
						if (objectData.DataGuid == validItems[i].Guid)
						{
							validItems.RemoveAt(i);
							break;
						}
					}
				}

				while (mObjectsForSale.Count < kNumberOfObjectsForSale && validItems.Count > 0)
				{
					// Entries with a higher Weight are more likely to be drawn.
					FruitVeggieStandData data = RandomUtil.GetWeightedRandomObjectFromList(validItems);
					FruitVeggieStandObjectData objectForSale = FruitVeggieStandObjectData.Create(data);
					if (objectForSale != null)
					{
						mObjectsForSale.Add(objectForSale);
					}
					// The drawn entry is removed even when Create fails, so a failing entry is
					// tried only once per call and the loop always ends.
					validItems.Remove(data);
				}
			}

			Dictionary<string, List<StoreItem>> dictionaryItems = new Dictionary<string, List<StoreItem>>();
			List<StoreItem> items = new List<StoreItem>();

			foreach (FruitVeggieStandObjectData objectData in mObjectsForSale)
			{
				// Starts from the slot's fixed sale price, so repeated calls show the same price
				// until the slot expires.
				int value = objectData.GetValue();

				SkillBasedCareer manager = sim.OccupationAsSkillBasedCareer;
				// Example for the matching career: 49 times 0.75 is 36.75, truncated to 36. With
				// an Ambitious tending sim, 36 times 1.2 is 43.2, giving 43. The result is not
				// passed through GetRoundedValue again.
				if ((manager != null) && ((long)manager.Guid == -2542281786877212976L))
				{
					value = (int) (value*kSelfEmployedGardnerDiscount);

					Sim consigningSim = SimDescription.GetCreatedSim(mTendingSimId);
					if (consigningSim != null)
					{
						if (consigningSim.HasTrait(TraitNames.Ambitious))
						{
							value = (int) (value*kAmbitiousSimFundsBoost);
						}
					}
				}

				// The slot's remaining quantity becomes the UI purchase limit.
				int purchaseLimit = 2;
				if (objectData != null)
				{
					purchaseLimit = objectData.mQuantity;
				}

				// The slot itself is passed as custom data, and CreateObjectCallBack turns it into
				// the bought object.
				LimitedQuantityStoreItem itemForSale = new LimitedQuantityStoreItem(objectData.GetLocalizedName(), value,
					objectData, objectData.GetThumbnailKey(), objectData.GetStoreUiItemId(), CreateObjectCallBack, null, null,	purchaseLimit);

				if (itemForSale != null)
				{
					itemForSale.SetPurchasedPrice = false;
					itemForSale.HideQuantity = false;
					if (!items.Contains(itemForSale))
					{
						items.Add(itemForSale);
					}
				}
			}

			// Consigned items from the whole active household are pooled, shuffled and capped, so
			// a different subset may appear on each call.
			if (Sim.ActiveActor != null)
			{
				List<ConsignedObject> activeSimsConsignedObjects = new List<ConsignedObject>();

				foreach (SimDescription sim1 in Sim.ActiveActor.Household.SimDescriptions)
				{
					List<ConsignedObject> list;

					if (mConsignedObjects.TryGetValue(sim1.SimDescriptionId, out list))
					{
						activeSimsConsignedObjects.AddRange(list);
					}
				}

				if (activeSimsConsignedObjects.Count > 0)
				{
					RandomUtil.RandomizeListOfObjects(activeSimsConsignedObjects);
					for (int j = 0; (j < kMaximumNumberOfPlayerItemsDisplayed) && (j < activeSimsConsignedObjects.Count); j++)
					{
						// Consigned items have no create callback and a limit of 0; their price is
						// GetValueOfSale rounded by GetRoundedValue.
						LimitedQuantityStoreItem itemForSale = new LimitedQuantityStoreItem(
							Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:UserConsignedItem",
								activeSimsConsignedObjects[j].DisplayName, Sim.ActiveActor.Household.Name),
							FruitVeggieStandData.GetRoundedValue(GetValueOfSale(activeSimsConsignedObjects[j], null)), activeSimsConsignedObjects[j].Object,
							activeSimsConsignedObjects[j].Thumbnail, activeSimsConsignedObjects[j].StoreUIItemID, null, null, null, 0);
						itemForSale.SetPurchasedPrice = false;
						itemForSale.HideQuantity = true;
						if (!items.Contains(itemForSale))
						{
							items.Add(itemForSale);
						}
					}
				}
			}

			dictionaryItems.Add("All", items);

			return dictionaryItems;
		}

		/// <summary>
		/// Makes a copy of the bought slot for the buyer and takes the original off the shelf. Null
		/// custom data returns an invalid guid, and any other type fails the cast.
		/// </summary>
		private ObjectGuid CreateObjectCallBack(
			object customData,
			ref Simulator.ObjectInitParameters initdata,
			Quality quality)
		{
			FruitVeggieStandObjectData result = null;

			FruitVeggieStandObjectData dataCast = (FruitVeggieStandObjectData) customData;

			if (dataCast != null)
			{
				result = new FruitVeggieStandObjectData(dataCast);
				RemoveObjectForSale(dataCast);
			}

			if (result == null)
			{
				return ObjectGuid.InvalidObjectGuid;
			}

			return result.ObjectId;
		}

		/// <summary>
		/// Gives a buff based on the ratio of price paid to the object's value, then re-enables the
		/// object's interactions.
		/// </summary>
		public void OnBoughtItem(Sim actor, IGameObject obj, int cost)
		{
			float ratio = cost/(float) obj.Value;
			float goodDealThreshold = kGotGoodDealThreshold;
			float ripOffThreshold = kGotRippedOffThreshold;

			// Frugal sims get a wider band on both sides: good deal at 0.9 or below and ripped off
			// at 1.1 or above. Example: paying 45 for a 50-value item is 0.9, a good deal only for
			// a Frugal sim.
			if (actor.HasTrait(TraitNames.Frugal))
			{
				goodDealThreshold += kFrugalThresholdModifier;
				ripOffThreshold -= kFrugalThresholdModifier;
			}

			if (ratio<= goodDealThreshold)
			{
				// Gullible sims get FeelingClever instead of GotGoodDeal.
				if (actor.HasTrait(TraitNames.Gullible))
				{
					actor.BuffManager.AddElement(BuffNames.FeelingClever, Origin.FromGullible);
				}
				else
				{
					actor.BuffManager.AddElement(BuffNames.GotGoodDeal, Origin.FromShopping);
				}
			}
			else if (ratio >= ripOffThreshold)
			{
				actor.BuffManager.AddElement(BuffNames.GotRippedOff, Origin.FromShopping);
			}

			obj.EnableInteractions();
		}

		/// <summary>
		/// Only crafted objects or objects with a sculpture component can be consigned; the custom
		/// data is ignored.
		/// </summary>
		private static bool IsObjectConsignable(IGameObject obj, object customData)
		{
			if (obj is ICraft)
			{
				return true;
			}

			return (obj.SculptureComponent != null);
		}

		private void AddObjectToSellableObjectsList(IGameObject obj, List<ISellableUIItem> consignableObjectsList)
		{
			consignableObjectsList.Add(new ConsignableUIItem((GameObject)obj, obj.GetLocalizedName(), obj.Value, kConsignmentLifespan, OnConsignedItem));
		}

		/// <summary>
		/// Lists consignable objects from the customer's own inventory first, then from the
		/// household's shared inventory.
		/// </summary>
		public override List<ISellableUIItem> CreateSellableObjectsList(Sim customer)
		{
			List<ISellableUIItem> result = new List<ISellableUIItem>();

			foreach (IGameObject obj in customer.Inventory.FindAll<IGameObject>(true, IsObjectConsignable))
			{
				AddObjectToSellableObjectsList(obj, result);
			}

			foreach (IGameObject obj in customer.Household.SharedFamilyInventory.Inventory.FindAll<IGameObject>(true, IsObjectConsignable))
			{
				AddObjectToSellableObjectsList(obj, result);
			}

			return result;
		}

		/// <summary>
		/// Files the object under the consigning sim's description id and counts the attempt per
		/// object id. It raises the notification flags and disables the object while it is
		/// consigned.
		/// </summary>
		private void OnConsignedItem(Sim actor, IGameObject obj)
		{
			List<ConsignedObject> consignedObjects;
			if (!mConsignedObjects.TryGetValue(actor.SimDescription.SimDescriptionId, out consignedObjects))
			{
				consignedObjects = new List<ConsignedObject>();
				mConsignedObjects[actor.SimDescription.SimDescriptionId] = consignedObjects;
			}
			consignedObjects.Add(new ConsignedObject(obj));

			if (!mConsignAttempts.ContainsKey(obj.ObjectId))
			{
				mConsignAttempts[obj.ObjectId] = 0;
			}
			// Repeat consignments add up. Three in one day reach the warning at 3; after one daily
			// decrement the count is 2.75, and the next consignment makes it 3.75, which warns
			// again.
			mConsignAttempts[obj.ObjectId]++;

			if (mConsignAttempts[obj.ObjectId] >= kNumberOfAttemptsWarning)
			{
				mShouldShowAttemptsWarning = true;
			}

			mItemsWereConsigned = true;
			obj.DisableInteractions();
		}

		/// <summary>
		/// Settles consignments only for sims in the active household that currently exist in the
		/// world, then decays every attempt count.
		/// </summary>
		private void OnDailyAlarm()
		{
			if (mConsignedObjects != null)
			{
				foreach (ulong simDescriptionId in mConsignedObjects.Keys)
				{
					SimDescription simDescription = SimDescription.Find(simDescriptionId);

					if (simDescription != null)
					{
						Sim customer = simDescription.CreatedSim;

						if ((customer != null) && (customer.IsInActiveHousehold))
						{
							SellConsignedItems(true, simDescription);
						}
					}
				}
			}

			// The keys are copied first because assigning through the indexer while enumerating
			// Keys would throw.
			foreach (ObjectGuid id in new List<ObjectGuid>(mConsignAttempts.Keys))
			{
				float value = mConsignAttempts[id];
				mConsignAttempts[id] = System.Math.Max(0, value - kDailyNumberOfAttemptsDecrement);
			}
		}

		/// <summary>
		/// Returns every consigned object to its owner before the game returns home; objects whose
		/// owner's description cannot be found are destroyed.
		/// </summary>
		private void OnPreReturnHome()
		{
			if (mConsignedObjects != null)
			{
				foreach (KeyValuePair<ulong, List<ConsignedObject>> kvp in mConsignedObjects)
				{
					SimDescription simDescription = SimDescription.Find(kvp.Key);

					if (simDescription != null)
					{
						Sim customer = simDescription.CreatedSim;
						Inventory inventory = simDescription.Household.SharedFamilyInventory.Inventory;
						Inventory customerInventory = null;

						if (customer != null)
						{
							customerInventory = customer.Inventory;
						}

						foreach (ConsignedObject obj in kvp.Value)
						{
							// Without an instantiated sim, or when its inventory refuses the
							// object, the household's shared inventory takes it.
							if (customerInventory == null || !customerInventory.TryToAdd(obj.Object))
							{
								inventory.TryToAdd(obj.Object);
							}
						}
					}
					else
					{
						foreach (ConsignedObject obj in kvp.Value)
						{
							obj.Object.Destroy();
						}
					}
				}

				// This leaves mConsignedObjects empty, so the code that reads it afterwards still
				// finds a dictionary.
				mConsignedObjects.Clear();
			}
		}

		/// <summary>
		/// Shows one notification for all items consigned during the visit, using the warning text
		/// if any object reached the attempt threshold. It is attributed to the tending sim when
		/// one exists.
		/// </summary>
		protected override void ShoppingCompleted(Sim customer)
		{
			if (mItemsWereConsigned)
			{
				ObjectGuid guid = ObjectGuid.InvalidObjectGuid;

				string notification = kBaseRegisterStringPath + "ConsignedObjectsInfo";

				if (mShouldShowAttemptsWarning)
				{
					notification = kBaseRegisterStringPath + "ConsignedObjectsInfoWarning";
				}

				Sim sim = SimDescription.GetCreatedSim(mTendingSimId);

				if (sim != null)
				{
					guid = sim.ObjectId;
				}

				customer.ShowTNSIfSelectable(Localization.LocalizeString(notification), StyledNotification.NotificationStyle.kGameMessagePositive, guid);

				mItemsWereConsigned = false;
				mShouldShowAttemptsWarning = false;
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Player-facing entry that forwards to CancelConsignedItems as a continuation, so the
		/// dialog runs in the same queue slot with the same priority.
		/// </summary>
		private sealed class Cancel : Interaction<Sim, FruitVeggieStand>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			#region Overrides

			protected override bool Run()
			{
				var interactionInstance = CancelConsignedItems.Singleton.CreateInstance(Target, Actor, Actor.InheritedPriority(), Autonomous,
					CancellableByPlayer);

				Actor.InteractionQueue.PushAsContinuation(interactionInstance, false);

				return (true);
			}

			#endregion

			#region Nested Objects

			private sealed class Definition : InteractionDefinition<Sim, FruitVeggieStand, Cancel>
			{
				/// <summary>
				/// Shown only when the stand is available and the sim has at least one consigned
				/// item. It is greyed out with a mood message when CheckForMotiveFailure reports
				/// distress.
				/// </summary>
				protected override bool Test(Sim a, FruitVeggieStand target, bool isAutonomous,
					ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!target.InteractionTestAvailability())
					{
						return false;
					}

					List<ConsignedObject> objectList;
					if (!target.mConsignedObjects.TryGetValue(a.SimDescription.SimDescriptionId, out objectList) || (objectList.Count == 0))
					{
						return false;
					}

					if (target.CheckForMotiveFailure(a))
					{
						greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", a));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, FruitVeggieStand target, InteractionObjectPair iop)
				{
					return LocalizeString("Cancel");
				}
			}

			#endregion
		}
	}
}
