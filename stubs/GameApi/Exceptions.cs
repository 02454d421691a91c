// Part of the game stand-in: Sims3.Gameplay.Exceptions.
namespace Sims3.Gameplay.Exceptions
{
    public class RouteFailureException : System.Exception
    {
    }
}
