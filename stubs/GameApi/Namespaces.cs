// Part of the game stand-in: namespaces that the files import; their types come in with the files that call them.
namespace Sims3.Gameplay.ObjectComponents.CookingEvents { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Appliances { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Entertainment { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Socializing.SocialComponents { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.WorldBuilder { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.DreamsAndPromises { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.RealEstate { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Gameobjects { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Lightning { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.RepairAndCleaning { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Actors.Roles { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Visitation { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Algorithms { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ObjectComponents.ComfortComponent { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Autonomy.InteractionObjectPairHandling { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Roles { internal static class NamespaceMarker { } }
namespace Sims3.UI.Controller { internal static class NamespaceMarker { } }
