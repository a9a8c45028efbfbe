// Scene meshes shaded with ambient occlusion from the signed distance field around the model.
#extension GL_OES_texture_3D : enable
precision highp float;
uniform vec4 Diffuse;
uniform vec4 ClipPlane;
uniform highp mat4 View2SDF;
uniform highp sampler3D SDFMap;
varying highp vec3 viewPos;
varying highp float faceID;
void main()
{
#ifdef CLIP
    if (dot(vec4(viewPos, 1.0), ClipPlane) < 0.0)
        discard;
#endif
    vec3 sdfPos = (vec4(viewPos, 1.0) * View2SDF).xyz;
    float occlusion = clamp(texture3D(SDFMap, sdfPos).r * 4.0, 0.3, 1.0);
    gl_FragColor = vec4(Diffuse.rgb * occlusion, Diffuse.a);
}
