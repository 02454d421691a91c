/*
 * A chew toy that adds no behavior of its own to ChewToy beyond its carry product version, and it
 * needs nothing at construction.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.Objects.Pets;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using RouteFailureException = Sims3.Gameplay.Exceptions.RouteFailureException;

namespace Sims3.Store.Objects
{
  [RuntimeExport]
  public class ChewToyHourglassTeldenix : ChewToy, ICarryableHasProductVersion
  {
    public ChewToyHourglassTeldenix()
    {
      
    }
    /// <summary>
    /// Reported through ICarryableHasProductVersion; the getter is fixed and always yields
    /// ProductVersion.EP5.
    /// </summary>
    public ProductVersion CarryProductVersion
    {
      get
      {
        return ProductVersion.EP5;
      }
    }
  }
}
