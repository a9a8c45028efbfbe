// Stands in for engine namespaces the app's files import without using a type from them (Common.BimEngine.Rendering,
// Dalux.Mobile.Rendering.Scene, CalbedexHLO, BimServer.Geometry): a namespace is only there for a using directive when
// the assembly holds a type in it, so each gets one internal marker class.
namespace Common.BimEngine.Rendering { internal static class Marker { } }
namespace Dalux.Mobile.Rendering.Scene { internal static class Marker { } }
namespace CalbedexHLO { internal static class Marker { } }
namespace BimServer.Geometry { internal static class Marker { } }
