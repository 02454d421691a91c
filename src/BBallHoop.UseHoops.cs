using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Store.Objects
{
    public partial class BBallHoop
    {
        public partial class UseHoops
        {
            /// <summary>
            /// The workout at the hoop: the sim goes to a shooting spot, changes for the workout
            /// where it is not dressed for one, and takes a shot a loop of the animation
            /// (WorkOutLoop) until fatigue or the player stops it. The hoop's fitness hooks count
            /// the time, and half an hour in, a skilled sim gets Pumped.
            /// </summary>
            protected override bool Run()
            {
                if (!Target.SimRouteToAthleticObject(Actor, out mWorkoutJig))
                {
                    return false;
                }
                StandardEntry();
                mCurrentStateMachine = Target.EnterStateMachineAndInitParameters(Actor, Actor.CurrentOutfitCategory != OutfitCategories.Athletic);
                BeginCommodityUpdates();
                StartStages();
                mCurrentStateMachine.RequestState("x", Target.JazzStateName(Actor, InteractionDefinition));
                Target.StartFitness(this);
                mWorkoutStartTime = SimClock.CurrentTime();
                mPumpedAlarm = AlarmManager.Global.AddAlarm(30f, TimeUnit.Minutes, AddPumped, "Work Out: Pumped", AlarmType.DeleteOnReset, Actor);
                bool result = DoLoop(ExitReason.Default, WorkOutLoop, mCurrentStateMachine);
                WorkoutFinished();
                Target.RequestWorkOutExit(mCurrentStateMachine);
                EndCommodityUpdates(result);
                StandardExit();
                return result;
            }
        }
    }
}
