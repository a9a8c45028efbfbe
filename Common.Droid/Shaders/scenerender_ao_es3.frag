// GLSL ES 3 version of scenerender_ao.frag.
precision highp float;
uniform vec4 Diffuse;
uniform vec4 ClipPlane;
uniform highp mat4 View2SDF;
uniform highp sampler3D SDFMap;
in highp vec3 viewPos;
in highp float faceID;
out vec4 fragColor;
void main()
{
#ifdef CLIP
    if (dot(vec4(viewPos, 1.0), ClipPlane) < 0.0)
        discard;
#endif
    vec3 sdfPos = (vec4(viewPos, 1.0) * View2SDF).xyz;
    float occlusion = clamp(texture(SDFMap, sdfPos).r * 4.0, 0.3, 1.0);
    fragColor = vec4(Diffuse.rgb * occlusion, Diffuse.a);
}
