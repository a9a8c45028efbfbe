// AR (ES 3) picking: the world-space vertices captured by transform feedback with their face IDs (see pick.frag).
uniform highp mat4 WorldViewProjection;
uniform highp mat4 WorldView;
uniform highp float IDOffset;
attribute highp vec3 vWorldPosition;
attribute highp vec3 vWorldNormal;
attribute highp vec2 vFaceID;
varying highp vec3 viewPos;
varying highp float faceID;
void main()
{
    vec4 position = vec4(vWorldPosition, 1.0);
    gl_Position = position * WorldViewProjection;
    viewPos = (position * WorldView).xyz;
    faceID = IDOffset + vFaceID.x + vFaceID.y * 65536.0;
}
