// Scene meshes in their diffuse color; the ID map's alpha hides a face (0) or tints it with its color.
precision highp float;
uniform vec4 Diffuse;
uniform vec4 ClipPlane;
uniform sampler2D IDMap;
uniform float IDMapHeight;
varying highp vec3 viewPos;
varying highp float faceID;
void main()
{
#ifdef CLIP
    if (dot(vec4(viewPos, 1.0), ClipPlane) < 0.0)
        discard;
#endif
    vec4 mask = texture2D(IDMap, vec2((mod(faceID, 4096.0) + 0.5) / 4096.0, (floor(faceID / 4096.0) + 0.5) / IDMapHeight));
    gl_FragColor = mask.a > 0.0 ? vec4(mask.rgb, Diffuse.a) : Diffuse;
}
