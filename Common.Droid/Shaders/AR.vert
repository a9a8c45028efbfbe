// AR: the model over the camera image; World places the mesh, WorldViewProjection projects it.
uniform highp mat4 WorldViewProjection;
uniform highp mat4 World;
attribute highp vec4 vPositionNormal;
attribute highp vec2 vFaceID;
varying highp vec3 worldPos;
void main()
{
    vec4 position = vec4(vPositionNormal.xyz, 1.0);
    gl_Position = position * WorldViewProjection;
    worldPos = (position * World).xyz;
}
