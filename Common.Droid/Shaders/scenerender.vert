// Scene meshes: quantized positions (normalized shorts) and face IDs; matrices are applied to row vectors.
uniform highp mat4 WorldViewProjection;
uniform highp mat4 WorldView;
uniform highp float IDOffset;
attribute highp vec4 vPositionNormal;
attribute highp vec2 vFaceID;
varying highp vec3 viewPos;
varying highp float faceID;
void main()
{
    vec4 position = vec4(vPositionNormal.xyz, 1.0);
    gl_Position = position * WorldViewProjection;
    viewPos = (position * WorldView).xyz;
    faceID = IDOffset + vFaceID.x + vFaceID.y * 65536.0;
}
