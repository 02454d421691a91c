/*
 * Holds the button's tunables, the shared cooldown stamp and MessWithStuff, the timed effect a
 * press starts. OnStartup makes the button an inventory item and offers PickUp and PushButton in
 * the world, plus PushButton from inventory. MessWithStuff takes a snapshot of the lot's TVs,
 * stereos and lights when it is built. A repeating one-minute alarm then toggles lights and
 * electronics at random on each tick until kSimMinutesForEffectToLast ticks have run.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Gameobjects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Objects.Lightning;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.Objects.Plumbing;

namespace Sims3.Store.Objects
{
	[RuntimeExport]
	public partial class StartAnythingButton : GameObject
	{
		private static readonly string sLocalizationKey = "Store/Objects/StartAnythingButton";

		/// <summary>
		/// Shared by every button instance; Invalid means no press is being timed.
		/// </summary>
		private static DateAndTime mLastUsed = DateAndTime.Invalid;

		[Tunable, TunableComment("Range:  +floats Description:  Number of sim minutes between use of the button.")]
		private static float kCooldownTimeInMinutes = 30f;

		[Tunable, TunableComment("Range:  +float  Description:  Chance of Failure breakage on button press")]
		private static float kFailChance = 0.2f;

		/// <summary>
		/// Also the threshold below which BreakObjects goes on to break the lot's breakable
		/// toilets.
		/// </summary>
		[Tunable, TunableComment("Range:  +int  Description:  Number of object to break.")]
		private static int kObjectsFlooding = 3;

		[Tunable, TunableComment("Range:  +ints  Description:  Sim minutes for electronics to be messed with.")]
		private static int kSimMinutesForEffectToLast = 10;

		[Tunable, TunableComment("Range:  +float  Description:  0 to 1 chance of toggling lights when button is pushed.  This is per electronic device.")]
		private static float kChanceOfTogglingElectronics = 0.7f;

		[Tunable, TunableComment("Range:  +float  Description:  0 to 1 chance of toggling tvs when button is pushed.  This is per electronic device.")]
		private static float kChanceOfTogglingTVs = 0.2f;
			
		public override void OnStartup()
		{
			AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
			AddInteraction(StartAnythingButton.PickUp.Singleton);
			AddInteraction(StartAnythingButton.PushButton.Singleton);
			AddInventoryInteraction(StartAnythingButton.PushButton.Singleton);
		}

		[Persistable]
		private class MessWithStuff : IAlarmOwner
		{
			AlarmHandle mAlarmHandle;
			Sims3.Gameplay.Abstracts.ILight[] lights;
			TV[] tvs;
			Stereo[] stereos;
			Sims3.Gameplay.Abstracts.IUserControlledLight[] onOffLights;
			uint mAlarmCallbackCounter;

			private MessWithStuff()
			{
			}

			public MessWithStuff(Sims3.Gameplay.Core.Lot lotCurrent)
			{
				tvs = lotCurrent.GetObjects<TV>();
				stereos = lotCurrent.GetObjects<Stereo>();
				lights = lotCurrent.GetObjects<Sims3.Gameplay.Abstracts.ILight>();
				onOffLights = lotCurrent.GetObjects<Sims3.Gameplay.Abstracts.IUserControlledLight>();
				// First tick at zero minutes, then one every sim minute, registered as
				// AlwaysPersisted with this object as its owner.
				mAlarmHandle = AlarmManager.Global.AddAlarmRepeating(0f, TimeUnit.Minutes, new AlarmTimerCallback(AlarmCallback), 1f, TimeUnit.Minutes, "Mess With Stuff", AlarmType.AlwaysPersisted, this);
			}

			void AlarmCallback()
			{
				mAlarmCallbackCounter += 1;
				// The alarm is removed on the tick that reaches the limit, yet that tick still
				// toggles, so the default 10 gives ten rounds of toggling.
				if (mAlarmCallbackCounter >= kSimMinutesForEffectToLast)
				{
					AlarmManager.Global.RemoveAlarm(mAlarmHandle);
				}
				ToggleLights();
				ToggleElectronics();
			}

			void ToggleLights()
			{
				// The color list is rebuilt on every tick, leaving out the three festive colors
				// and Custom.
				LightGameObject.LightColor[] colors = (LightGameObject.LightColor[])Enum.GetValues(typeof(LightGameObject.LightColor));
				List<LightGameObject.LightColor> listColors = new List<LightGameObject.LightColor>();
				foreach (LightGameObject.LightColor color in colors)
				{
					if(color == LightGameObject.LightColor.RedFestive || color == LightGameObject.LightColor.GreenFestive || color == LightGameObject.LightColor.YellowFestive || color == LightGameObject.LightColor.Custom)
					{
						continue;
					}
					listColors.Add(color);
				}
				
				foreach (Sims3.Gameplay.Abstracts.ILight light in lights)
				{
					if (RandomUtil.RandomChance01(kChanceOfTogglingElectronics))
					{
						LightGameObject.SetColorLight(light, RandomUtil.GetRandomObjectFromList(listColors));
					}
				}

				foreach (Sims3.Gameplay.Abstracts.IUserControlledLight light in onOffLights)
				{
					if (RandomUtil.RandomChance01(kChanceOfTogglingElectronics))
					{
						// On a coin flip the whole room's lights switch, otherwise just this
						// light; either way the new state is the opposite of this light's current
						// one.
						if (RandomUtil.CoinFlip())
						{
							light.SwitchLightsInRoom(!light.IsLightOn(), false);

						}
						else
						{
							light.SwitchLight(!light.IsLightOn(), false);
						}
					}
				}
			}

			void ToggleElectronics()
			{
				foreach (TV tv in tvs)
				{
					// TVs use their own lower chance and can be toggled again on any later tick.
					if (RandomUtil.RandomChance01(kChanceOfTogglingTVs))
					{
						if (tv.TurnedOn)
						{
							tv.TurnOff();
						}
						else
						{
							tv.TurnTvOn(null, null);
						}
					}
				}

				for (int i = 0; i < stereos.Length; i++)
				{
					Stereo stereo = stereos[i];
					if (stereo != null && RandomUtil.RandomChance01(kChanceOfTogglingElectronics))
					{
						if (stereo.TurnedOn)
						{
							stereo.TurnOff();
						}
						else
						{
							stereo.SwitchMusicToDance(null, null);
						}
						// Clearing the entry means each stereo is toggled at most once for the
						// whole effect; the null check skips it from then on.
						stereos[i] = null;
					}
				}
			}
		}

		private static string LocalizeString(string name, params object[] parameters)
		{
			// Example: the name "Foo" yields the key "Store/Objects/StartAnythingButton:Foo".
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
	}
}
