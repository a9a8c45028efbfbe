// AR: the model fades out between FadeStart and FadeEnd from the eye and between the floor and the ceiling; in plane mode
// the camera image (BGTex, through Screen2BG) shows instead.
#ifdef EXTERNALTEXTURE
#extension GL_OES_EGL_image_external : require
#endif
precision highp float;
uniform vec4 Diffuse;
uniform vec3 EyePos;
uniform float FadeStart, FadeEnd, FloorPosY, CeilingPosY;
uniform int PlaneMode;
uniform mat3 Screen2BG;
#ifdef EXTERNALTEXTURE
uniform samplerExternalOES BGTex;
#else
uniform sampler2D BGTex;
#endif
varying highp vec3 worldPos;
void main()
{
    if (worldPos.y < FloorPosY || worldPos.y > CeilingPosY)
        discard;
    if (PlaneMode == 1)
    {
        gl_FragColor = texture2D(BGTex, (Screen2BG * vec3(gl_FragCoord.xy, 1.0)).xy);
        return;
    }
    float fade = 1.0 - clamp((distance(worldPos, EyePos) - FadeStart) / max(FadeEnd - FadeStart, 0.001), 0.0, 1.0);
    gl_FragColor = vec4(Diffuse.rgb, Diffuse.a * fade);
}
