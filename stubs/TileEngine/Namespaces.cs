// Stands in for TileEngine.TileRender, a tile-engine namespace the app's files import without using a type from it: a
// namespace is only there for a using directive when the assembly holds a type in it, so it gets an internal marker class.
namespace TileEngine.TileRender { internal static class Marker { } }
