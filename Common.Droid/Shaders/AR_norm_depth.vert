// AR g-buffer: view-space normal and linear depth of the model.
uniform highp mat4 WorldViewProjection;
uniform highp mat4 WorldView;
attribute highp vec4 vPositionNormal;
attribute highp vec2 vFaceID;
varying highp vec3 viewPos;
void main()
{
    vec4 position = vec4(vPositionNormal.xyz, 1.0);
    gl_Position = position * WorldViewProjection;
    viewPos = (position * WorldView).xyz;
}
