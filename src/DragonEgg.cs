/*
 * Runs a dragon egg from pickup to hatching. Adding the egg to a Sim's inventory records that Sim
 * as owner and starts two persisted alarms, a warning and the hatch itself. Leaving an inventory
 * without entering the world cancels both alarms and resets incubation. When the hatch alarm
 * fires, the egg waits while it is in use, asks its holder to put it down, or, once it is in the
 * world, swaps itself for a new baby dragon through a shared animation state machine and destroys
 * itself. Each alarm handle is reset to kInvalidHandle when removed, so removal can be repeated.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Store.Objects;

namespace Sims3.Store.Objects
{
	public partial class BabyDragon
	{
		[RuntimeExport]
		public partial class DragonEgg : GameObject, ICarryable, IHasRouteRadius, IHasObjectInventoryInteractions, INotHauntable, INonPurgeableFromNPCInventory
		{
			#region constants
			public const string kPackageName = "Dragon Egg";
			public const string kScriptClass = "Sims3.Store.Objects.BabyDragon+DragonEgg";
			public const string kEggName = "dragonegg";
			/// <summary>
			/// Script event raised by the hatch animation; OnAnimationEvent acts only on this id.
			/// </summary>
			private const uint kHatchEggEventId = 501;
			#endregion

			#region Properties

			/// <summary>
			/// The owner is kept as a SimDescription id rather than a Sim reference. The getter
			/// returns null when the description is missing or invalid, and otherwise whatever
			/// CreatedSim holds. Setting null stores 0.
			/// </summary>
			public Sim Owner
			{
				get
				{
					SimDescription simDesc = SimDescription.Find(mOwnerDescId);
					if (simDesc == null || !simDesc.IsValidDescription)
					{
						return null;
					}
					return simDesc.CreatedSim;
				}
				set 
				{
					if (value != null)
					{
						mOwnerDescId = value.SimDescription.SimDescriptionId;
					}
					else
					{
						mOwnerDescId = 0;
					}
				}
			}
			#endregion

			#region mebers

			bool mIncubationStarted = false;
			bool mHatchingStarted = false;
			/// <summary>
			/// Equal weights, one for each dragon type index passed to RandomUtil.GetWeightedIndex;
			/// CreateDragon uses only the first three when DragonCanBeBlack is false.
			/// </summary>
			float[] mDragonTypeWeights = (new float[]{1,1,1,1});
			ulong mOwnerDescId = 0;
			public static float kPlaceEggCheckTime = 2f;
			BabyDragon mDragon = null;
			AlarmHandle mHatchAlarmHandler = AlarmHandle.kInvalidHandle;
			AlarmHandle mHatchMessagAlarmHandler = AlarmHandle.kInvalidHandle;
			AlarmHandle mHatchCleanupAlarm = AlarmHandle.kInvalidHandle;

			#endregion

			#region tunables
			[Tunable, TunableComment("Range: Positive Float.  Description: Sim minutes it takes a Dragon Egg to hatch.")]
			public static float kHatchTime = 300;
			[Tunable, TunableComment("Range: Positive Float. Description: Sim minutes before dragon egg hatching to show the announcement TNS.")]
			static float kHatchTimeWarning = 10;
			#endregion





			public DragonEgg()
			{
				
			}
			public override void OnCreation()
			{
				base.OnCreation();
			}

			public override void OnStartup()
			{
				AddComponent<ItemComponent>( new object[] { ItemComponent.SimInventoryItem } );
				AddFlags(FlagField.GeneralCensorFlag);
				ItemComponent ItemComponentBase = ItemComp as ItemComponent;
				if (ItemComponentBase != null)
				{
					// Each handler is removed before being added, so running OnStartup again
					// leaves a single subscription.
					ItemComponentBase.OnAddToInventoryEvent -= new ItemComponent.OnAddToInventoryCallback(OnAddToInventoryEvent);
					ItemComponentBase.OnAddToInventoryEvent += new ItemComponent.OnAddToInventoryCallback(OnAddToInventoryEvent);
					ItemComponentBase.OnRemoveFromInventoryEvent -= new ItemComponent.OnRemoveFromInventoryCallback(OnRemoveFromInventoryEvent);
					ItemComponentBase.OnRemoveFromInventoryEvent += new ItemComponent.OnRemoveFromInventoryCallback(OnRemoveFromInventoryEvent);
					//add a hook to get into the inventory routing to refuse the sims inventory (kids are not allowed to carry eggs)
					ItemComponentBase.CanAddToInventoryDelegate = CanAddToInventory;
				}
				AddInteractions();
			}

			public override bool IsLiveDraggingEnabled()
			{
				return false;
			}

			private void AddInteractions()
			{
				AddInteraction( BabyDragon.DragonEgg.TalkToEgg.Singleton );
				AddInteraction( BabyDragon.DragonEgg.PickUpEgg.Singleton );

				AddInventoryInteraction( BabyDragon.DragonEgg.TalkToEgg.Singleton );
				AddInventoryInteraction( BabyDragon.DragonEgg.PutEggDown.Singleton );
			}
			
			/// <summary>
			/// Inventories not owned by a Sim are accepted; a Sim's inventory is refused when that
			/// Sim is a child or younger.
			/// </summary>
			public bool CanAddToInventory(Inventory inventory)
			{
				Sim sim = inventory.Owner as Sim;
				return (sim == null) || (!sim.SimDescription.ChildOrBelow);
			}

			public override Sims3.UI.Tooltip CreateTooltip( Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition )
			{
				if (GameStates.IsBuildBuyLikeState) return base.CreateTooltip( mousePosition, mousedOverWindow, ref tooltipPosition );
				else return new LiveUpdateSimpleTextTooltip(this.HatchTimeLeftCallback);
			}

			private string HatchTimeLeftCallback()
			{
				string hatchIsInLabel = Localization.LocalizeString( "CatalogObjects/Name:DragonEgg" );
				if (mIncubationStarted)
				{
					hatchIsInLabel += " - " + SimClockUtils.GetTextRelativeExact( TimeUnit.Hours, base.GetTimeLeft( mHatchAlarmHandler, TimeUnit.Minutes ), false );
				}
				return hatchIsInLabel;
			}

			private void OnAddToInventoryEvent( IGameObject objAdded, Inventory inventory)
			{
				DragonEgg egg = objAdded as DragonEgg;
				if ((egg != null))
				{
					// An inventory not owned by a Sim sets Owner to null, which stores id 0, and
					// incubation is not started.
					this.Owner = inventory.Owner as Sim;
					if (this.Owner != null && !mIncubationStarted)
                    {
						StartIncubation();
                    }
				}
			}

			private void StartIncubation()
			{
				if (!mIncubationStarted)
				{
					mIncubationStarted = true;
					mHatchAlarmHandler = AddAlarm(kHatchTime, TimeUnit.Minutes, new AlarmTimerCallback(HatchCallback), "Dragon Egg alarm", AlarmType.AlwaysPersisted);
					mHatchMessagAlarmHandler = AddAlarm(kHatchTime - kHatchTimeWarning, TimeUnit.Minutes, new AlarmTimerCallback(HatchWarningCallback), "Dragon Egg Warning alarm", AlarmType.AlwaysPersisted);
				}
			}

			private void OnRemoveFromInventoryEvent( IGameObject objRemoved, Inventory inventory )
			{
				// Alarms are cancelled only when the egg leaves the inventory without entering the
				// world; when it is placed in the world they keep running so it can hatch there.
				if (!objRemoved.InWorld)
                {
					CleanupAlarm();
					mIncubationStarted = false;
                }
            }

			public void HatchWarningCallback()
			{
				bool hasNotifiedPlayer = false;
				// The owner is told only when the egg is in an inventory and the owner's Sim
				// exists. Otherwise, a notification anchored on the egg is shown if the lot's
				// household is active.
				if (InInventory)
				{
					// The Dragon Egg has an actor owner. Notify the owner.
					Sim actor = Owner;
					if (actor != null)
					{
						actor.ShowTNSIfSelectable(LocalizeString("AboutToHatch"), StyledNotification.NotificationStyle.kSystemMessage);
						hasNotifiedPlayer = true;
					}
				}
				if (!hasNotifiedPlayer)
				{
					if (LotCurrent.Household != null && LotCurrent.Household.IsActive)
					{
						// The Dragon Egg is on the lot. Notify the player with a network message.
						StyledNotification.Format format = new StyledNotification.Format(LocalizeString("AboutToHatch"), ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
						StyledNotification.Show(format);
					}
				}
            }

            public void HatchCallback()
            {
				// Interactions are stripped when the egg is in the world or has an owner; an
				// ownerless egg in an inventory keeps them.
				if (Owner != null || !InInventory)
				{
					RemoveAllInteractions();
					RemoveAllInventoryInteractions();
					mHatchingStarted = true;
				}
                // Both incubation alarms are removed here, so every retry below relies on the
                // newly added Place Egg alarm.
                CleanupAlarm();
				Sim actor = Owner;
				// While any interaction uses the egg, hatching is put off and retried after
				// kPlaceEggCheckTime minutes.
				if (InUse)
				{
					//have to put down the egg first
					mHatchAlarmHandler = AddAlarm(kPlaceEggCheckTime, TimeUnit.Minutes, new AlarmTimerCallback(HatchCallback), "Place Egg alarm", AlarmType.AlwaysPersisted);
				}
				else
				{
					// If the egg is in the world, it swaps for a dragon. If it is in an owner's
					// inventory, a Nurturing-priority PutEggDown is queued unless one is already
					// queued, and the check repeats so a later call finds the egg in the world. If
					// it is in an inventory with no owner, incubation is marked stopped with no
					// alarm left, so it restarts on the next add.
					if (!InInventory)
					{
						//swap in game object out of world
						StartOneShotFunction(new Function(SwapEggWithDragon), GameObject.OneShotFunctionDisposeFlag.CancelOnLocationChange);
					}
					else if (actor!=null)
					{
						//put it down
						if (!actor.InteractionQueue.HasInteractionOfType(DragonEgg.PutEggDown.Singleton))
						{
							DragonEgg.PutEggDown item = DragonEgg.PutEggDown.Singleton.CreateInstance(this, actor, new InteractionPriority( InteractionPriorityLevel.Nurturing ), false, false) as DragonEgg.PutEggDown;
							actor.InteractionQueue.Add(item);
						}
						mHatchAlarmHandler = AddAlarm(kPlaceEggCheckTime, TimeUnit.Minutes, new AlarmTimerCallback(HatchCallback), "Place Egg alarm", AlarmType.AlwaysPersisted);
					}
					else
					{
						mIncubationStarted = false;
					}

				}
            }
			private bool DragonCanBeBlack()
			{
				// The black type is allowed only when DownloadContent reports a package name for
				// this package id; a null name disallows it.
				string packageName = DownloadContent.GetPackageName( new PackageId(9925417845591071422ul, 2256012146225794007ul) );

				if (packageName == null)
				{
					return false;
				}
				return true;
			}
			private BabyDragon CreateDragon()
			{
				// Get a OOW dragon.

				mDragon = GlobalFunctions.CreateObjectOutOfWorld( "BabyDragon", (ProductVersion)uint.MaxValue ) as BabyDragon;
				if (mDragon == null)
				{
					return null;
				}
				mDragon.AddToWorld();
				DragonType dragonType;
				// Determine the type of dragon we're hatching.
				if (DragonCanBeBlack())
				{
					// GetWeightedIndex picks an index in proportion to its weight, so each of the
					// first four DragonType values has a 1 in 4 chance here, and 1 in 3 among the
					// first three below.
					dragonType = (DragonType)RandomUtil.GetWeightedIndex(mDragonTypeWeights);
				}
				else
				{
					float[] weights = new float[] { mDragonTypeWeights[0], mDragonTypeWeights[1], mDragonTypeWeights[2] };
					dragonType = (DragonType)RandomUtil.GetWeightedIndex(weights);
				}
				mDragon.SetDragonType( dragonType, false );

				return mDragon;
			}

			private void SwapEggWithDragon()
			{
				CreateDragon();

				// Any earlier failsafe is cleared before a 30-minute one is set; that alarm calls
				// HatchingCleanup unless it is removed once the sequence below completes.
				RemoveHatchCleanupAlarm();
				//add a backup in case something went wrong
				mHatchCleanupAlarm = AddAlarm(30, TimeUnit.Minutes, new AlarmTimerCallback(this.HatchingCleanup), "Hatching Failsafe Cleanup", AlarmType.AlwaysPersisted);
				if (mDragon != null)
				{
					// Set up the Dragon state machines.
					mDragon.mHatching = true;
					// The egg and the dragon share the dragon's state machine. The hatch event
					// handler is registered before any state is entered, so it is in place when
					// the animation raises the event.
					mDragon.mDragonStateMachine = StateMachineClient.Acquire(mDragon, kStateMachineName, AnimationPriority.NurturingPrepareForBirth - 10);
					mDragon.mDragonStateMachine.SetActor(kDragonName, mDragon);
					mDragon.mDragonStateMachine.SetActor(DragonEgg.kEggName, this);

					mDragon.mDragonStateMachine.AddOneShotScriptEventHandler(kHatchEggEventId, OnAnimationEvent);

					mDragon.mDragonStateMachine.EnterState(DragonEgg.kEggName, "EnterEgg");
					mDragon.mDragonStateMachine.EnterState(kDragonName, "EnterEgg");

					mDragon.mDragonStateMachine.RequestState(false, DragonEgg.kEggName, "HatchEgg");
					mDragon.mDragonStateMachine.RequestState(true, kDragonName, "HatchEgg");
					//play egg creature creat animation

					// Move the Dragon into the same position as the Dragon egg.
					mDragon.SetPosition(Position);
					mDragon.SetForward(ForwardVector);

					mDragon.AddToWorld();
					mDragon.mDragonStateMachine.RequestState(false, DragonEgg.kEggName, "ExitEgg");//HatchEgg is only an enter to not de-rez the egg

					// On this path cleanup runs right after the animation requests and destroys
					// the egg, and then the failsafe alarm is dropped.
					HatchingCleanup();
					RemoveHatchCleanupAlarm();
                }
				else
				{
					// No dragon could be created, so hatching is retried through HatchCallback
					// after kPlaceEggCheckTime minutes.
					mHatchAlarmHandler = AddAlarm(kPlaceEggCheckTime, TimeUnit.Minutes, new AlarmTimerCallback(HatchCallback), "Place Egg alarm", AlarmType.AlwaysPersisted);
				}
            }

			private void RemoveHatchCleanupAlarm()
			{
				if(mHatchCleanupAlarm!=AlarmHandle.kInvalidHandle)
				{
					RemoveAlarm( mHatchCleanupAlarm );
					mHatchCleanupAlarm = AlarmHandle.kInvalidHandle;
				}
			}

			/// <summary>
			/// Ends the hatch. The dragon is made fully opaque, the egg is detached from the state
			/// machine, the dragon returns to its ground idle with mHatching cleared, and the egg
			/// destroys itself.
			/// </summary>
			private void HatchingCleanup()
			{
				mDragon.SetOpacity(1, 0);
				mDragon.mDragonStateMachine.RemoveActor(kEggName);
				mDragon.StartOnGroundIdle();
				mDragon.mHatching = false;
				this.Destroy();
			}

			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				uint eventId = evt.EventId;
				if (eventId != kHatchEggEventId) return;

				// At the hatch event, the egg is hidden, the dragon is freed from any parent and
				// made visible.
				SetOpacity(0, 1);
				mDragon.UnParent();
				mDragon.ResetParentingHierarchy(true);
				mDragon.SetOpacity(1, 0);
			}

			private void CleanupAlarm()
			{
				if (mHatchAlarmHandler != AlarmHandle.kInvalidHandle)
				{
					RemoveAlarm(mHatchAlarmHandler);
					mHatchAlarmHandler = AlarmHandle.kInvalidHandle;
				}
				if (mHatchMessagAlarmHandler != AlarmHandle.kInvalidHandle)
				{
					RemoveAlarm(mHatchMessagAlarmHandler);
					mHatchMessagAlarmHandler = AlarmHandle.kInvalidHandle;
				}
			}
		}
	}
}
