// GLSL ES 3 version of scenerender.vert (the code prefixes #version 300 es).
uniform highp mat4 WorldViewProjection;
uniform highp mat4 WorldView;
uniform highp float IDOffset;
in highp vec4 vPositionNormal;
in highp vec2 vFaceID;
out highp vec3 viewPos;
out highp float faceID;
void main()
{
    vec4 position = vec4(vPositionNormal.xyz, 1.0);
    gl_Position = position * WorldViewProjection;
    viewPos = (position * WorldView).xyz;
    faceID = IDOffset + vFaceID.x + vFaceID.y * 65536.0;
}
