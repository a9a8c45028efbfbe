/*
 * Vertex categories for polygon processing; UNDEFINED is the default value.
 */
namespace RalsaRo.Geometry2D {
	enum VertexType {
		UNDEFINED,
		REGULAR_VERTEX,
		START_VERTEX,
		END_VERTEX,
		SPLIT_VERTEX,
		MERGE_VERTEX
	}
}
