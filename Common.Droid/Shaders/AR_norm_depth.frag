// AR g-buffer: RGB the view-space normal, A the depth between Near and Far.
#extension GL_OES_standard_derivatives : enable
precision highp float;
uniform float Near, Far;
varying highp vec3 viewPos;
void main()
{
    vec3 normal = normalize(cross(dFdx(viewPos), dFdy(viewPos)));
    gl_FragColor = vec4(normal * 0.5 + 0.5, clamp((-viewPos.z - Near) / (Far - Near), 0.0, 1.0));
}
