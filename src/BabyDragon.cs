/*
 * Implements a baby dragon object that lives either loose on a lot or in a Sim's inventory, and
 * changes its look and summon interactions by dragon type. OnStartup registers the world and
 * inventory interactions, applies the current type, and hooks the inventory-add event that
 * destroys a second dragon of the same type. On the ground, one state machine plays the idles, and
 * a persisted alarm switches the dragon between sleeping and awake through SleepCallback. Pulling
 * it from an inventory acquires a state machine on the Sim and installs a CarryingDragonPosture
 * that shares that machine. Reset, dispose and import all run ObjectCleanup, which releases the
 * machine, fly jig, sleep alarm and effect handles. The renamed flag, name and type are persisted.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.DynamicMusic;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.RabbitHoles;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.SP.Store;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Gameplay;
using Sims3.Gameplay.CelebritySystem;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Plants;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Core.NotAvailable;
using Sims3.SP;
using Sims3.ThreeDeeWorld.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.SP.Hospital;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.CAS.Store;
using Sims3.Store;
namespace Sims3.Store.Objects
{
	[RuntimeExport]
	public partial class BabyDragon : GameObject, INotHauntable, IHasObjectInventoryInteractions, GameObject.IDoNotDuplicateOnClone, INonPurgeableFromNPCInventory
	{
		public BabyDragon()
		{}
		
		/// <summary>
		/// While false, SetDragonType overwrites mName with the type's localized default name. Once
		/// true, CanInteractWithDragon refuses NPC actors for a loose dragon.
		/// </summary>
		private bool mHasBeenNamed = false;
		/// <summary>
		/// Set once a ground idle has been requested. StopOnGroundIdle only waits for the dragon to
		/// wake while this is true.
		/// </summary>
		private bool mDoindGroundIdle = false;
		
		private const ulong kBabyDragon_RuneCharmStore				= 0x9A7F5F1919DF0041;
		private const ulong kBabyDragon_FieryTormentStore			= 0x9A7F5F1919DF0043;
		private const ulong kBabyDragon_DragonSingedStore			= 0x9A7F5F1919DF004D;
		private const ulong kBabyDragon_DragonBiteStore				= 0x9A7F5F1919DF004E;
		// The moods that the rune charm lifts, in ids that no other file of the plug-in uses.
		private const ulong kTrance_4								= 0x9A7F5F1919DF0051;
		private const ulong kBabyDragonIntoTheDarkness_Chill		= 0x9A7F5F1919DF0052;
		private const ulong kBreak_Crime1							= 0x9A7F5F1919DF0053;
		private const ulong kScaredOfBabyDragonVampire				= 0x9A7F5F1919DF0054;
		private const ulong kScaredOfBabyDragonVampire_FirstTime	= 0x9A7F5F1919DF0055;
		
		/// <summary>
		/// Every request below names this machine and uses the dragon actor name. The carrying Sim
		/// is bound as actor "x".
		/// </summary>
		private const string kStateMachineName = "babydragon_store";
		private const string kDragonName = "dragon";

		private const int kJigCleanupAlarm = 3;

		private StateMachineClient mDragonStateMachine = null;

		private DateAndTime mLastTimeTreasureRun;
		private DateAndTime mLastTimeHarvestRun;
		private DateAndTime mLastTimeDeathFlowerRun;

		/// <summary>
		/// Changed only by SleepCallback. GoingToSleep and WakingUp hold only while a blocking
		/// RequestState call runs.
		/// </summary>
		private DragonState mCurrentDragonState = DragonState.Awake;
		private bool mDragonOnShoulder = false;
		private bool mNoStandTransition = false;
		
		/// <summary>
		/// Makes InUse report true while a pickup is under way.
		/// </summary>
		private bool mBeingPickedUp = false;
		
		/// <summary>
		/// While true, the hand tool cannot pick the dragon up.
		/// </summary>
		private bool mHatching = false;

		private string mName = string.Empty;

		/// <summary>
		/// kInvalidHandle means no sleep alarm is pending.
		/// </summary>
		private AlarmHandle mSleepAlarmHandler = AlarmHandle.kInvalidHandle;

		#region LanguageStuff
		/// <summary>
		/// The key is sLocalizationKey, a colon, then the name. For example, "NoMoreThanOne" is
		/// looked up under that prefix.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters );
		}
		#endregion

		/// <summary>
		/// Indexes DragonDefs by the enum's integer value, so the table order must match the
		/// DragonType values.
		/// </summary>
		private DragonInfo GetDragonInfo( DragonType dragonType)
		{
			return DragonDefs[(int)dragonType];
		}
		
		private DragonType mCurrentDragonType;

		public override void OnCreation()
		{
			base.OnCreation();
		}

        /// <summary>
        /// The item component is added first so that ItemComp exists when the handler is attached
        /// at the end.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });

            AddFlags(GameObject.FlagField.IsDragonPet);

            AddInteraction(NameIt.Singleton);
            AddInteraction(Pickup.Singleton);
            AddInteraction(Fly.Singleton);
            AddInteraction(Feed.Singleton);
            AddInteraction(Play.Singleton);
            AddInteraction(TalkTo.Singleton);

            AddInventoryInteraction(NameIt.Singleton);
            AddInventoryInteraction(GetOut.Singleton);
            AddInventoryInteraction(Fly.Singleton);
            AddInventoryInteraction(Feed.Singleton);
            AddInventoryInteraction(Play.Singleton);
            AddInventoryInteraction(TalkTo.Singleton);

			// Forced, so the material, geometry and summon interactions are applied even when the
			// type equals the field's default.
			SetDragonType(mCurrentDragonType, true);

            // Removing before adding keeps the handler from being attached twice if startup runs
            // again.
            ItemComp.OnAddToInventoryEvent -= OnAddToInventoryEvent;
            ItemComp.OnAddToInventoryEvent += OnAddToInventoryEvent;
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_SetDragonType.Singleton);
        }

		/// <summary>
		/// Cleanup runs and the pickup flag is cleared before InUse is read. A pickup cut short by
		/// the reset therefore does not stop the ground idles from restarting.
		/// </summary>
		protected override void DoReset(ResetInformation resetInformation)
		{
			ObjectCleanup();
			mBeingPickedUp			= false;
			mDragonOnShoulder		= false;
			mCurrentDragonState		= DragonState.Awake;
			mHatching				= false;
			// Captured before the base reset. Idles restart only for a dragon that is out of any
			// inventory and not in use.
			bool startGroundIdle	= !InInventory && !InUse;
			base.DoReset(resetInformation);

			if(startGroundIdle)
			{
				AcquireStateMachineStartGroundIdles();
			}
		}

		/// <summary>
		/// Detaches the inventory delegate and parent from the item component before the base
		/// dispose.
		/// </summary>
		public override void Dispose()
		{
			ObjectCleanup();
			if(ItemComp != null)
			{
				ItemComp.CanAddToInventoryDelegate = null;
				ItemComp.InventoryParent = null;
			}
			base.Dispose();
		}
		
		/// <summary>
		/// Each handle is stopped, disposed and set to null. A second call finds nothing left to
		/// release.
		/// </summary>
		private void ObjectCleanup(){
			if(mDragonStateMachine != null){
				mDragonStateMachine.Dispose();
				mDragonStateMachine = null;
			}

			CleanupFlyJig();

			CleanupSleepAlarm();

			if(mInitialFXHandle != null)
			{
				mInitialFXHandle.Stop();
				mInitialFXHandle.Dispose();
				mInitialFXHandle = null;
			}
			if(mCastSpellFXHandle != null)
			{
				mCastSpellFXHandle.Stop();
				mCastSpellFXHandle.Dispose();
				mCastSpellFXHandle = null;
			}
			if(mImbueFXHandle != null)
			{
				mImbueFXHandle.Stop();
				mImbueFXHandle.Dispose();
				mImbueFXHandle = null;
			}
			if(mFireballFXHandle != null)
			{
				mFireballFXHandle.Stop();
				mFireballFXHandle.Dispose();
				mFireballFXHandle = null;
			}
			if(mSleepFXHandle != null)
			{
				mSleepFXHandle.Stop();
				mSleepFXHandle.Dispose();
				mSleepFXHandle = null;
			}
		}
		
		/// <summary>
		/// Reports true during a pickup even when the base class sees no user.
		/// </summary>
		public override bool InUse
		{
			get
			{
				if(mBeingPickedUp)
				{
					return true;
				}

				return base.InUse;
			}
		}
		
		public override bool IsLiveDraggingEnabled()
		{
			return false;
		}
		
		/// <summary>
		/// Returns early when the type is unchanged, unless forceRun is set. The old type's summon
		/// interactions are removed by their runtime type before mCurrentDragonType changes. For
		/// example, switching from type A to type B drops A's summons, applies B's material and
		/// geometry, then adds B's summons both on the object and in the inventory.
		/// </summary>
		public void SetDragonType(DragonType type, bool forceRun)
		{
			if(type == mCurrentDragonType && !forceRun)
			{
				return;
			}

			if(mHasBeenNamed == false)
			{
				// Builds the localization key from the enum name plus "Dragon".
				mName = LocalizeString(type.ToString() + "Dragon");
			}

			//Remove super summon interactions
			DragonInfo defInfo	= GetDragonInfo(mCurrentDragonType);
			if(defInfo != null)
			{
				InteractionDefinition[] defObjs = defInfo.GetSummonInteractions();
				foreach(InteractionDefinition defObj in defObjs)
				{
					RemoveInteractionByType(defObj.GetType());
				}
			}

			mCurrentDragonType		= type;
			DragonInfo info			= GetDragonInfo(type);

			SetMaterial(info.mMaterial);
			SetGeometryState(info.mGeoState);

			//Add super summon interactions
			InteractionDefinition[] objs = info.GetSummonInteractions();
			foreach (InteractionDefinition obj in objs)
			{
				AddInteraction(obj);
				AddInventoryInteraction(obj);
			}
		}
		#region VFX Helpers
		/// <summary>
		/// One handle per effect kind. Starting an effect on a handle first stops whatever that
		/// handle held.
		/// </summary>
		private VisualEffect mInitialFXHandle	= null;
		private VisualEffect mCastSpellFXHandle	= null;
		private VisualEffect mImbueFXHandle		= null;
		private VisualEffect mFireballFXHandle	= null;
		private VisualEffect mSleepFXHandle		= null;
		
		private const uint kInitialVFXEventId 		= 201;
		private const uint kCastSpellVFXEventId 	= 202;
		private const uint kImbueVFXEventId 		= 301;
		private const uint kFireballReactVFXEventId	= 302;
		// The death flower's spell is cast on the cast-spell event.
		private const uint kFireSpellVFXEventId		= kCastSpellVFXEventId;
		
		/// <summary>
		/// Stopping first leaves the handle null, so the null check always passes and a new effect
		/// is created. If Create returns null, the handle stays null and nothing starts. Parenting
		/// to the slot makes the effect follow the object.
		/// </summary>
		private void StartVFX( GameObject obj, ref VisualEffect vfxHandle, string vfxName, Slot slotName) {
			StopVFX(ref vfxHandle);
			if(vfxHandle == null) {
				vfxHandle	= VisualEffect.Create(vfxName);
				if(vfxHandle != null) {
					vfxHandle.ParentTo(obj, slotName);
					vfxHandle.Start();

				}
			}
		}
		
		/// <summary>
		/// Places the effect at the object's position and orientation at this moment. The effect is
		/// not parented, so it stays where it was placed when the object moves.
		/// </summary>
		private void StartVFXObjPos(IGameObject obj, ref VisualEffect vfxHandle, string vfxName) {
			StopVFX(ref vfxHandle);
			if(vfxHandle == null) {
				vfxHandle	= VisualEffect.Create(vfxName);
				if(vfxHandle != null) {
					vfxHandle.SetPosAndOrient(obj.Position, obj.ForwardVector, obj.UpVector);
					vfxHandle.Start();
				}
			}
		}
		
		/// <summary>
		/// All of the dragon's own effects attach to its head effect slot.
		/// </summary>
		private void StartDragonVFX( ref VisualEffect vfxHandle, string vfxName) {
			StartVFX(this, ref vfxHandle, vfxName, Slot.FXHead);
		}
		
		private void StartSimVFX( Sim targetSim, ref VisualEffect vfxHandle, string vfxName, Slot slotName) {
			StartVFX(targetSim, ref vfxHandle, vfxName, slotName);
		}
		
		private void StopVFX(ref VisualEffect vfxHandle) {
			if(vfxHandle != null) {
				vfxHandle.Stop();
				vfxHandle.Dispose();
				vfxHandle = null;
			}
		}

		#endregion

		#region Camera Shake
		/// <summary>
		/// The camera-to-dragon distance is clamped into kCameraShakeDistanceRange before it is
		/// interpolated. A camera beyond either bound therefore shakes the same as one at that
		/// bound.
		/// </summary>
		private void ShakeCamera()
		{
			// Get the intensity of the shake.
			Vector3 distVec		= CameraController.GetPosition() - this.Position;
			float dist			= distVec.Length();
			dist				= MathUtils.Clamp(dist, kCameraShakeDistanceRange[0], kCameraShakeDistanceRange[1]);
			// Intensity is the top of kCameraIntensityRange minus the value interpolated from the
			// clamped distance.
			float intensity 	= kCameraIntensityRange[1] - MathHelpers.LinearInterpolate(kCameraShakeDistanceRange[0], kCameraShakeDistanceRange[1], kCameraIntensityRange[0], kCameraIntensityRange[1], dist);

			// Shake the camera!!
			CameraController.Shake(intensity, kCameraShakeDuration);
		}
		#endregion
		
		private void CleanupSleepAlarm()
		{
			if(mSleepAlarmHandler != AlarmHandle.kInvalidHandle)
			{
				RemoveAlarm(mSleepAlarmHandler);
				mSleepAlarmHandler = AlarmHandle.kInvalidHandle;
			}
		}
		/// <summary>
		/// The first sleep toggle fires after a random 20 to 100 seconds. The alarm is persisted
		/// with saves, and AlarmWillYield lets it yield to the running task.
		/// </summary>
		private void StartOnGroundIdle()
		{
			AcquireStateMachineStartGroundIdles();
			mSleepAlarmHandler = base.AddAlarm(RandomUtil.GetFloat(20, 100), TimeUnit.Seconds, new AlarmTimerCallback(SleepCallback), "Dragon Sleep alarm", AlarmType.AlwaysPersisted);
			AlarmWillYield(mSleepAlarmHandler);
		}
		
		/// <summary>
		/// A machine is acquired only when none is held and the object id is valid. Otherwise an
		/// existing machine, such as one left after a carry, is reused as it is. If neither holds,
		/// nothing is requested and mDoindGroundIdle stays unchanged.
		/// </summary>
		private void AcquireStateMachineStartGroundIdles()
		{
			if(mDragonStateMachine == null && Sims3.SimIFace.Objects.IsValid(this.ObjectId))
			{
				mDragonStateMachine = StateMachineClient.Acquire(this, kStateMachineName);
				mDragonStateMachine.SetActor(kDragonName, this);
				mDragonStateMachine.EnterState(kDragonName, "ENTER_DragonOnGround");
			}

			//Note: There is no else because we reset so we can reacquire it
			
			if(mDragonStateMachine != null)
			{
				// The animation picks the dragon's variant from this number in the type's
				// DragonInfo.
				mDragonStateMachine.SetParameter( "dragonType", (Number)GetDragonInfo(mCurrentDragonType).mNumber );
				mDragonStateMachine.RequestState(false, kDragonName, "IdleOnGround");
				mDoindGroundIdle = true;
			}
		}
		
		/// <summary>
		/// Each call first reschedules itself for 20 to 100 seconds, then flips the state. Asleep
		/// goes to awake, which stops the sleep effect, and awake goes to asleep, which starts the
		/// type's sleep effect. Each flip blocks on RequestState. With no state machine, the alarm
		/// is only removed, so the cycle ends.
		/// </summary>
		private void SleepCallback()
		{
			CleanupSleepAlarm();

			if(mDragonStateMachine != null)
			{
				mSleepAlarmHandler = base.AddAlarm(RandomUtil.GetFloat(20, 100), TimeUnit.Seconds, new AlarmTimerCallback(SleepCallback), "Dragon Sleep alarm", AlarmType.AlwaysPersisted);

				if(mCurrentDragonState == DragonState.Asleep)
				{
					mCurrentDragonState = DragonState.WakingUp;
					StopVFX(ref mSleepFXHandle);
					mDragonStateMachine.RequestState(true, kDragonName, "IdleOnGround");
					mCurrentDragonState = DragonState.Awake;
				}
				else if(mCurrentDragonState == DragonState.Awake)
				{
					mCurrentDragonState = DragonState.GoingToSleep;
					mDragonStateMachine.RequestState(true, kDragonName, "Sleep");
					StartDragonVFX(ref mSleepFXHandle, GetDragonInfo(mCurrentDragonType).mSleepVFX);
					mCurrentDragonState = DragonState.Asleep;
				}
				else
				{
					// Reached when a transitional state is seen, which means a blocking request is
					// still running. The longer alarm set above is replaced by one due within 5
					// seconds, so the flip is retried soon.
					CleanupSleepAlarm();
					mSleepAlarmHandler = base.AddAlarm(RandomUtil.GetFloat(5), TimeUnit.Seconds, new AlarmTimerCallback(SleepCallback), "Dragon Sleep alarm", AlarmType.AlwaysPersisted);
				}

				// Prevents long running animations from ending during a dragon autonomy action such as flying.
				AlarmWillYield(mSleepAlarmHandler);
			}
		}
		
		/// <summary>
		/// A sleeping or dozing dragon is woken through SleepCallback. The loop then sleeps the
		/// simulator task between checks until the state is Awake, giving up after 60 seconds of
		/// elapsed clock time.
		/// </summary>
		private void StopOnGroundIdle()
		{
			CleanupSleepAlarm();
			if(mDoindGroundIdle && mDragonStateMachine != null)
			{
				if( mCurrentDragonState != DragonState.Awake && mCurrentDragonState != DragonState.WakingUp)
				{
					SleepCallback();
				}

				float maxTime = SimClock.ElapsedTime(TimeUnit.Seconds);
				maxTime += 60;
				while( mCurrentDragonState != DragonState.Awake)
				{
					
					// Let him finish doing his thing.  Just are prevent infinite loop.
					Simulator.Sleep(60);
					if( SimClock.ElapsedTime(TimeUnit.Seconds) > maxTime)
					{
						break;
					}
				}
				// Removes the alarm that SleepCallback scheduled while waking the dragon, so no
				// sleep toggle fires after the idle stops.
				CleanupSleepAlarm();
			}
			mDoindGroundIdle = false;
			StopVFX(ref mSleepFXHandle);
		}
		/// <summary>
		/// Keys are cached per type in mThumbnailCache, whose entries must start as
		/// kInvalidThumbnailKey. The key takes the hash of the type's material name and adds the
		/// type's integer value to the group id. For example, a type with value 2 gets the base
		/// group id plus 2.
		/// </summary>
		public override ThumbnailKey GetThumbnailKey()
		{
			DragonType type 		= mCurrentDragonType;
			string material			= GetDragonInfo(mCurrentDragonType).mMaterial;

			if( mThumbnailCache[(int)type] == ThumbnailKey.kInvalidThumbnailKey)
			{
				ThumbnailKey key	= base.GetThumbnailKey();
				key.mMaterialState	= ResourceUtils.HashString32(material);
				key.mDescKey.GroupId	+= (uint)(int)type;
				mThumbnailCache[(int)type]	= key;
			}
			return mThumbnailCache[(int)type];
		}
		/// <summary>
		/// The tooltip shows the current name, either the given name or the type's default.
		/// </summary>
		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			return new SimpleTextTooltip(mName);
		}

		/// <summary>
		/// Destroys an added dragon when the inventory already holds or carries one of the same type
		/// </summary>
		private void OnAddToInventoryEvent(IGameObject objAdded, Inventory inventory)
		{
			// Dragons added to the shared family inventory are never checked for duplicates.
			if(inventory.Owner is SharedFamilyInventory)
			{
				return;
			}
			BabyDragon added = objAdded as BabyDragon;
			if(added != null && added is BabyDragon)
			{
				// obj != added skips the dragon that was just added, since the search can return
				// it too. The newcomer is destroyed, and the dragon already held stays.
				foreach(BabyDragon obj in inventory.FindAll<BabyDragon>(false))
				{	
					if(obj.mCurrentDragonType == added.mCurrentDragonType && obj != added)
					{
						added.Destroy();
						return;
					}
				}

				// The dragon a Sim carries in its posture stack counts as held, so adding a second
				// dragon of that type destroys the new one.
				Sim actor = inventory.Owner as Sim;
				if(actor != null)
				{
					CarryingDragonPosture post = GetCarryDragonPosture(actor);
					if(post != null && post.mDragon.mCurrentDragonType == added.mCurrentDragonType && added != post.mDragon)
					{
						added.Destroy();
						return;
					}
					
				}
			}
		}

		public override bool HandToolAllowUserPickup()
		{
			if (mHatching) return false;
			return base.HandToolAllowUserPickup();
		}
		
		#region Persistence

		/// <summary>
		/// Property stream keys. Each value is read back under the same key it was written with.
		/// </summary>
		private uint kDragonNameField		= 0x8B77FEF5;
		private uint kDragonTypeField		= 0x8B77FEF6;
		private uint kDragonRenamed			= 0x92030499;
		/// <summary>
		/// Reads the renamed flag with false as the default, and the name with the current name as
		/// the default. The type is read only if the name was read, with the current type as the
		/// default. The type is not forced, so an unchanged type skips the interaction swap.
		/// Cleanup then drops the old machine, and ground idles restart only for a loose, unused
		/// dragon.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool success = base.ImportContent(resKeyTable, objIdTable, reader);
			if(success == true)
			{
				reader.ReadBool(kDragonRenamed, out mHasBeenNamed, false);
				success		= reader.ReadString(kDragonNameField, out mName, mName);

				int type	= 0;
				if(success == true)
				{
					reader.ReadInt32(kDragonTypeField, out type, (int)mCurrentDragonType);
				}

				if(success == true)
				{
					SetDragonType((DragonType)type, false);
					//Re-acquiring stuff
					ObjectCleanup();
					if(!InUse && !InInventory)
					{
						AcquireStateMachineStartGroundIdles();
					}
				}
			}
			return success;
		}
		
		/// <summary>
		/// The renamed flag is written even when the base export fails. The name and type are
		/// written only while every earlier write succeeded.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool success = base.ExportContent(resKeyTable, objIdTable, writer);

			writer.WriteBool(kDragonRenamed, mHasBeenNamed);
			if(success == true)
			{
				success		= writer.WriteString(kDragonNameField, mName);
			}
			
			if(success == true)
			{
				success		= writer.WriteInt32(kDragonTypeField, (int)mCurrentDragonType);
			}

			return success;
		}
		#endregion
		
		#region Interaction Helpers
		
		/// <summary>
		/// Walks from the current posture back through PreviousPosture and returns the first
		/// carrying posture. It returns null when the stack holds none.
		/// </summary>
		private CarryingDragonPosture GetCarryDragonPosture(Sim Actor)
		{
			Posture post = Actor.Posture;
			while(post != null)
			{
				CarryingDragonPosture dragon = (post as CarryingDragonPosture);
				if(dragon != null)
				{
					return dragon;
				}
				post = post.PreviousPosture;
			}
			return null;
		}

		/// <summary>
		/// Zombies, and actors with no description, are refused before the normal checks run.
		/// </summary>
		private bool CanInteractWithDragonPreventZombies(Sim Actor, ref GreyedOutTooltipCallback callback)
		{
			if(Actor == null  || Actor.SimDescription == null || Actor.SimDescription.IsZombie)
			{
				return false;
			}
			return CanInteractWithDragon(Actor, ref callback);
		}
		/// <summary>
		/// The order of checks matters. A dragon in an inventory always passes, and a named loose
		/// dragon refuses NPCs. The dragon the actor already carries passes. Another dragon of the
		/// same type, carried or in the inventory, greys the interaction out with NoMoreThanOne.
		/// For example, a Sim carrying a type-X dragon cannot pick up a second type-X dragon, but
		/// can pick up any other type.
		/// </summary>
		private bool CanInteractWithDragon(Sim Actor, ref GreyedOutTooltipCallback callback)
		{
			if(Actor == null)
			{
				return false;
			}

			if(InInventory == true)
			{
				return true;
			}

			if(Actor.IsNPC && mHasBeenNamed)
			{
				return false;
			}

			CarryingDragonPosture dragon =  GetCarryDragonPosture(Actor);

			//Already picked this dude up.
			if(dragon != null && dragon.mDragon == this)
			{
				return true;
			}

			//Another dragon has been picked up.
			if(dragon != null && dragon.mDragon != null && dragon.mDragon.mCurrentDragonType == mCurrentDragonType)
			{
				callback = InteractionInstance.CreateTooltipCallback(LocalizeString("NoMoreThanOne"));
				return false;
			}

			foreach(BabyDragon Target in Actor.Inventory.FindAll<BabyDragon>(false))
			{
				if(Target.mCurrentDragonType == mCurrentDragonType)
				{
					callback = InteractionInstance.CreateTooltipCallback(LocalizeString("NoMoreThanOne"));
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Fails without side effects unless the actor holds the dragon and the removal succeeds.
		/// </summary>
		private bool RemoveFromInventory(Sim Actor, BabyDragon Target)
		{
			if(Actor == null || Target == null)
			{
				return false;
			}

			if(Actor.Inventory.Contains(Target) == false)
			{
				return false;
			}

			if(Actor.Inventory.TryToRemove(Target) == false)
			{
				return false;
			}
			
			// The machine is acquired on the Sim. The posture built below receives the same
			// machine, so the carry animations and the dragon share one state.
			Target.mDragonStateMachine = StateMachineClient.Acquire(Actor, kStateMachineName);
			Target.StopOnGroundIdle();
			Target.mDragonStateMachine.Reset();
			
			Target.mDragonStateMachine.SetActor(kDragonName, Target);
			Target.mDragonStateMachine.SetActor("x", Actor);
			
			Target.mDragonStateMachine.EnterState("x", "ENTER_PullFromInventory");
			Target.mDragonStateMachine.EnterState(kDragonName, "ENTER_PullFromInventory");

			CarryingDragonPosture post	= new CarryingDragonPosture(Actor, Target, Target.mDragonStateMachine);
			Actor.Posture				= post;
			
			Target.mDragonStateMachine.RequestState(false, "x", "Idle");
			// The dragon request blocks, so the method returns only once both actors have reached
			// Idle.
			Target.mDragonStateMachine.RequestState(true, kDragonName, "Idle");

			return true;
		}

		private BabyDragon.Jig mFlyJig	= null;
		/// <summary>
		/// Always leaves mFlyJig null, whether or not a jig existed.
		/// </summary>
		private void CleanupFlyJig()
		{
			if(mFlyJig != null)
			{
				mFlyJig.Destroy();
			}

			mFlyJig	= null;
		}
		
		/// <summary>
		/// The idle is pushed as a continuation of the actor's current interaction at
		/// RequiredRunNow priority.
		/// </summary>
		private void StartDragonIdle(Sim actor)
		{
			DragonIdle dragonIdle = (BabyDragon.DragonIdle.Singleton.CreateInstance(this, actor, new InteractionPriority(InteractionPriorityLevel.RequiredRunNow), true, false) as DragonIdle);
			actor.InteractionQueue.TryPushAsContinuation(actor.CurrentInteraction, dragonIdle);
		}
		
		/// <summary>
		/// Does nothing unless the dragon sits on the shoulder. Afterwards both actors are back in
		/// Idle and the flag is cleared.
		/// </summary>
		private void PutDragonOnArmIfNeeded()
		{
			if(mDragonOnShoulder && mDragonStateMachine != null)
			{
				mDragonStateMachine.RequestState(false, "x", "Idle");
				mDragonStateMachine.RequestState(true, kDragonName, "Idle");
				mDragonOnShoulder = false;
			}
		}
		
		/// <summary>
		/// The Sim's request does not block. The dragon's request blocks until both settle.
		/// </summary>
		private void ReturnToIdle()
		{
			if(mDragonStateMachine != null)
			{
				mDragonStateMachine.RequestState(false, "x", "Idle");
				mDragonStateMachine.RequestState(true, kDragonName, "Idle");
			}
		}
		
		/// <summary>
		/// Resets the machine and re-enters both actors with quickIdle set, for use when the
		/// current state cannot reach Idle directly.
		/// </summary>
		private void ReturnToIdleWithEnter()
		{
			if(mDragonStateMachine != null)
			{
				mDragonStateMachine.Reset();
				mDragonStateMachine.SetParameter("quickIdle", YesOrNo.yes);
				mDragonStateMachine.EnterState("x", "ENTER");
				mDragonStateMachine.EnterState(kDragonName, "ENTER");
				mDragonStateMachine.RequestState(false, "x", "Idle");
				mDragonStateMachine.RequestState(true, kDragonName, "Idle");
			}
		}
		
		/// <summary>
		/// A dragon that already has a parent counts as picked up and returns true. Otherwise
		/// Pickup runs inline, and a failure to create or run it returns false.
		/// </summary>
		private bool PickupInInteraction(Sim actor)
		{
			if(Parent == null)
			{
				Pickup pickup = (Pickup.Singleton.CreateInstance(this, actor, new InteractionPriority(InteractionPriorityLevel.RequiredRunNow), true, true) as Pickup);
				if(pickup == null)
				{
					return false;
				}
				if(!pickup.RunInteraction())
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Greys the interaction out with NoValidTargets when the filter below leaves no Sims.
		/// </summary>
		private bool InteractionHasTargets(Sim a, ref GreyedOutTooltipCallback callback, TargetingIgnoreFlags targetIgnoreFlags)
		{
			if(GetValidTargetSims(a, targetIgnoreFlags).Count < 1)
			{
				callback = InteractionInstance.CreateTooltipCallback(LocalizeString("NoValidTargets"));
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// A null relationship skips the change. Otherwise liking changes by the given amount and
		/// the liking effect plays.
		/// </summary>
		private void LTRChangeWithVFX(Sim Actor, Sim Target, float change)
		{
			Relationship rel = Relationship.Get(Actor, Target, true);
			
			if( rel != null)
			{
				rel.LTR.UpdateLikingAndShowLikingVFX(change, Actor, Target);
			}
		}
		/// <summary>
		/// Uses the actor's lot when the dragon is in an inventory, since the dragon then has no
		/// lot of its own. The list keeps only human teens and older who are not the actor and not
		/// service Sims. It drops bots, and pregnant Sims or imaginary friends when the matching
		/// flag is set. For example, with IgnorePregnant set, a pregnant adult on the lot is
		/// skipped.
		/// </summary>
		private List<Sim> GetValidTargetSims(Sim actor, TargetingIgnoreFlags flags)
		{
			List<Sim> Sims = new List<Sim>();

			Lot lot = LotCurrent;
			if(InInventory)
			{
				lot = actor.LotCurrent;
			}
			foreach(Sim Target in lot.GetAllActors())
			{
				if(	Target.SimDescription.IsEP11Bot) continue;
				
				if((flags & TargetingIgnoreFlags.IgnorePregnant) != 0 && Target.SimDescription.IsPregnant) continue;
				if((flags & TargetingIgnoreFlags.IgnoreImaginaryFriends) != 0 && Target.SimDescription.IsImaginaryFriend) continue;
				if(!Target.SimDescription.TeenOrAbove || Target == actor || Target.IsHuman == false || Target.Service != null)
				{
					continue;
				}
				Sims.Add(Target);
			}
			return Sims;
		}

		private static bool SimIsSwimming(Sim sim)
		{
			if(sim != null && sim.Posture is SwimmingInPool)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The Sim is hidden, moved to the jig's SimB slot, added to the lot, marked with a
		/// one-shot teleport effect, then faded back to full opacity.
		/// </summary>
		private void TeleportSimToSpot(Sim sim, SocialJigTwoPerson jig)
		{
			if(jig == null)
			{
				return;
			}

			sim.SetOpacity(0, 0);
			sim.SetPosition(jig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
			sim.SetForward(jig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
			sim.AddToLot();
			VisualEffect teleVFX = VisualEffect.Create("store_babyDragon_tele");
			if(teleVFX != null)
			{
				teleVFX.SetPosAndOrient(sim.Position, sim.ForwardVector, sim.UpVector);
				teleVFX.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
			}
			sim.SetOpacity(1, 2);
		}
		#endregion
	}
}
