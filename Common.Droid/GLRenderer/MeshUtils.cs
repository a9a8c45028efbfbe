/*
 * Builds a cube of side 1 centred on the origin as a plain triangle list.
 */
using System.Collections.Generic;
using OpenTK;

namespace Common.Droid.GLRenderer
{
    public static class MeshUtils
    {
        public static Mesh3D CreateUnitBox()
        {
            var vertices = new List<Vector3>();
            // Three axes times two sides give six faces of two triangles each, 36 vertices in all.
            for (int axis = 0; axis < 3; axis++)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    Vector3 Corner(float a, float b)
                    {
                        var corner = new Vector3();
                        // Example: axis 0, side -1 and Corner(-1, 1) give (-0.5, -0.5, 0.5).
                        corner[axis] = side * 0.5f;
                        corner[(axis + 1) % 3] = a * 0.5f;
                        corner[(axis + 2) % 3] = b * 0.5f;
                        return corner;
                    }
                    // The negative side lists its corners in reverse order, so every face winds
                    // counterclockwise when seen from outside.
                    var quad = side > 0
                        ? new[] { Corner(-1, -1), Corner(1, -1), Corner(1, 1), Corner(-1, 1) }
                        : new[] { Corner(-1, -1), Corner(-1, 1), Corner(1, 1), Corner(1, -1) };
                    vertices.AddRange(new[] { quad[0], quad[1], quad[2], quad[0], quad[2], quad[3] });
                }
            }
            return new Mesh3D { Vertices = vertices.ToArray() };
        }
    }
}
