using Sims3.SimIFace;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// The slots of the rock climbing wall's model that its code names: where a Sim starts to
	/// climb, and the bell that rings for a win.
	/// </summary>
	public static class ClimbingSlots
	{
		public static readonly Slot StartClimbing = Slots.Hash("StartClimbing");
		public static readonly Slot WinningClimbingBell = Slots.Hash("WinningClimbingBell");
	}
}
