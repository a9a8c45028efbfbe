// Stands in for the parts of the sign-in libraries that the app's files import without using a type from them
// (DaluxID.ClientLib.Requests/.Downloads, DaluxID.Base.ClientLib(.Resources), CalbedexID.ClientLib.Types, CalbedexIDLib,
// CalbedexIDShared): a namespace is only there for a using directive when the assembly holds a type in it, so each gets
// one internal marker class.
// DaluxID.ClientLib.SimpleHttpClient is named by a using alias (LoginViewModel) and never called.
namespace DaluxID.ClientLib { public class SimpleHttpClient { } }
namespace DaluxID.ClientLib.Requests { internal static class Marker { } }
namespace DaluxID.ClientLib.Downloads { internal static class Marker { } }
namespace DaluxID.Base.ClientLib.Resources { internal static class Marker { } }
namespace CalbedexID.ClientLib.Types { internal static class Marker { } }
namespace CalbedexIDLib { internal static class Marker { } }
namespace CalbedexIDShared { internal static class Marker { } }
