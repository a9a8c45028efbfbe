// Namespaces the first commit's files import without using a type from them: a namespace is only there for a using directive
// when something is declared in it.
namespace Common.Droid.Navigation { internal static class Marker { } }
namespace Common.Drawing { internal static class Marker { } }
namespace RalsaRo.FileHandling { internal static class Marker { } }
