// Measuring: the same encoding as pick.frag (face ID, packed view distance and normal), read by the measure picks.
#extension GL_OES_standard_derivatives : enable
precision highp float;
uniform vec4 ClipPlane;
uniform float FAR;
varying highp vec3 viewPos;
varying highp float faceID;
vec3 pack(float v)
{
    vec3 enc = fract(vec3(1.0, 255.0, 65025.0) * v);
    enc -= enc.yzz * vec3(1.0 / 255.0, 1.0 / 255.0, 0.0);
    return enc.zyx;
}
void main()
{
#ifdef CLIP
    if (dot(vec4(viewPos, 1.0), ClipPlane) < 0.0)
        discard;
#endif
    float pixel = floor(gl_FragCoord.x);
    if (pixel < 1.0)
        gl_FragColor = vec4(mod(faceID, 256.0), mod(floor(faceID / 256.0), 256.0), floor(faceID / 65536.0), 255.0) / 255.0;
    else if (pixel < 2.0)
        gl_FragColor = vec4(0.0, pack(clamp(-viewPos.z / FAR, 0.0, 0.999)));
    else
    {
        vec3 normal = normalize(cross(dFdx(viewPos), dFdy(viewPos)));
        gl_FragColor = vec4(pack(normal.x * 0.5 + 0.5).yz, pack(normal.y * 0.5 + 0.5).yz);
    }
}
