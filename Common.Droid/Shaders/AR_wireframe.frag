// AR wireframe: edges where the g-buffer's normal or depth changes between neighbouring pixels (resolution: one pixel in uv).
precision highp float;
uniform sampler2D tex;
uniform vec2 resolution;
varying vec2 tc;
void main()
{
    vec4 center = texture2D(tex, tc);
    vec4 right = texture2D(tex, tc + vec2(resolution.x, 0.0));
    vec4 up = texture2D(tex, tc + vec2(0.0, resolution.y));
    float edge = step(0.1, length(center - right) + length(center - up));
    gl_FragColor = vec4(vec3(1.0), edge * center.a);
}
