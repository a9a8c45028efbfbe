// AR (ES 3): the camera image (BGTex through Screen2BG) where a plane is (PlaneMode), else the vertex color; fragments
// behind one of the planes are dropped.
#ifdef EXTERNALTEXTURE
#extension GL_OES_EGL_image_external : require
#endif
precision highp float;
uniform int PlaneMode;
uniform int PlaneCount;
uniform vec4 Planes[8];
uniform mat3 Screen2BG;
#ifdef EXTERNALTEXTURE
uniform samplerExternalOES BGTex;
#else
uniform sampler2D BGTex;
#endif
varying highp vec3 worldPos;
varying lowp vec4 color;
void main()
{
    for (int i = 0; i < 8; i++)
        if (i < PlaneCount && dot(vec4(worldPos, 1.0), Planes[i]) < 0.0)
            discard;
    gl_FragColor = PlaneMode == 1 ? texture2D(BGTex, (Screen2BG * vec3(gl_FragCoord.xy, 1.0)).xy) : color;
}
