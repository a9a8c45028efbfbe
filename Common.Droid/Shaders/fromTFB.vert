// AR (ES 3): draws the world-space vertices captured by transform feedback with their normals and colors.
uniform highp mat4 WorldViewProjection;
attribute highp vec3 vWorldPosition;
attribute highp vec3 vWorldNormal;
attribute lowp vec4 vColor;
attribute highp vec2 vFaceID;
varying highp vec3 worldPos;
varying lowp vec4 color;
void main()
{
    gl_Position = vec4(vWorldPosition, 1.0) * WorldViewProjection;
    worldPos = vWorldPosition;
    color = vColor;
}
