#!/usr/bin/env python3
"""Writes the two models that carry AvaGlide's own effects, as ready-built MonoGame .xnb files:
  ../Models/<World>/Weather/<Day|Sunset|Night>/WaterPlane.xnb  water effect (CameraPosition,
      ReflectTexture, EnableReflection), a flat quad whose bounding sphere x 75 is the world size
  ../Models/Common/ThermalSpiral.xnb  technique "HardwareInstancing" (World, View, Projection,
      instance matrix in BLENDWEIGHT0-3, tint in COLOR0), a spiral ribbon of radius and height 1
The effects are GLSL in MonoGame's compiled effect format (MGFX v10, OpenGL), which mgfxc would
write from HLSL but cannot run here. Content.mgcb copies the outputs; the build does not run this.
Rerun after a change:  python3 AvaGlide/Content/Effects/make_effects.py
"""
import math, os, struct, zlib

CONTENT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
WORLDS = ['Red Rock Ravine', 'Whistling Ridge', 'Frostbite Spire']
WEATHERS = ['Day', 'Sunset', 'Night']
WATER_HALF_SIZE = 100  # sphere radius 141 x 75 = world size 10607: turn back at 3394, 1697 high


def I(*v): return struct.pack('<%di' % len(v), *v)
def F(*v): return struct.pack('<%df' % len(v), *v)
def B(*v): return bytes(v)


def n7(n):  # 7-bit encoded count
    out = b''
    while n >= 0x80:
        out += B(n & 0x7F | 0x80)
        n >>= 7
    return out + B(n)


def s(text):  # .NET BinaryWriter string
    return n7(len(text.encode())) + text.encode()


# GLSL as mgfxc writes it: vs_uniforms_vec4 holds World, View, Projection (registers = columns)
VS_HEAD = '''#ifdef GL_ES
precision highp float;
precision mediump int;
#endif
uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
#define M(i) mat4(vs_uniforms_vec4[i], vs_uniforms_vec4[i + 1], vs_uniforms_vec4[i + 2], vs_uniforms_vec4[i + 3])
'''
VS_TAIL = '''	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
'''
PS_HEAD = '''#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
'''
WATER_VS = VS_HEAD + '''attribute vec4 vs_v0;
varying vec4 vTexCoord0;
varying vec4 vTexCoord1;
void main()
{
	vTexCoord0 = vs_v0 * M(0);
	gl_Position = (vTexCoord0 * M(4)) * M(8);
	vTexCoord1 = gl_Position;
''' + VS_TAIL
# Flat water colour, mixed with the reflection target at the pixel's screen position when
# EnableReflection is set; more of it at grazing angles from CameraPosition.
WATER_PS = PS_HEAD + '''uniform vec4 ps_uniforms_vec4[2];
uniform sampler2D ps_s0;
varying vec4 vTexCoord0;
varying vec4 vTexCoord1;
void main()
{
	vec3 toEye = normalize(ps_uniforms_vec4[0].xyz - vTexCoord0.xyz);
	vec2 screen = vTexCoord1.xy / vTexCoord1.w * vec2(0.5, -0.5) + 0.5;
	float amount = ps_uniforms_vec4[1].x * (0.3 + 0.5 * (1.0 - abs(toEye.y)));
	gl_FragColor = vec4(mix(vec3(0.12, 0.3, 0.42), texture2D(ps_s0, screen).rgb, amount), 1.0);
}
'''
# The instance matrix arrives as its rows, so mat4(rows) * p is p times the matrix.
THERMAL_VS = VS_HEAD + '''attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
attribute vec4 vs_v3;
attribute vec4 vs_v4;
attribute vec4 vs_v5;
varying vec4 vFrontColor;
void main()
{
	gl_Position = ((mat4(vs_v1, vs_v2, vs_v3, vs_v4) * (vs_v0 * M(0))) * M(4)) * M(8);
	vFrontColor = vs_v5;
''' + VS_TAIL
THERMAL_PS = PS_HEAD + '''varying vec4 vFrontColor;
void main()
{
	gl_FragColor = vFrontColor;
}
'''

IDENTITY = (1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)
WVP = [(2, 3, name, 4, 4, IDENTITY) for name in ('World', 'View', 'Projection')]
WVP_BUFFER = ('vs_uniforms_vec4', 192, [(0, 0), (1, 64), (2, 128)])


def effect(technique, params, buffers, vs, ps):
    """MGFX v10 body. params: (class, type, name, rows, columns, default); buffers: (uniform,
    bytes, [(parameter, offset)]); shaders: (glsl, [(sampler uniform, texture parameter)],
    [buffer], [(attribute, usage, index)])."""
    body = I(len(buffers))
    for name, size, entries in buffers:
        body += s(name) + struct.pack('<hi', size, len(entries))
        body += b''.join(struct.pack('<iH', p, o) for p, o in entries)
    body += I(2)
    for is_vs, (glsl, samplers, cbs, attributes) in ((1, vs), (0, ps)):
        body += B(is_vs) + I(len(glsl)) + glsl.encode() + B(len(samplers))
        for slot, (name, p) in enumerate(samplers):
            body += B(0, slot, slot, 0) + s(name) + B(p)
        body += B(len(cbs), *cbs) + B(len(attributes))
        body += b''.join(s(name) + B(usage, index) + struct.pack('<h', 0) for name, usage, index in attributes)
    body += I(len(params))
    for cls, typ, name, rows, cols, value in params:
        body += B(cls, typ) + s(name) + s('') + I(0) + B(rows, cols) + I(0, 0) + F(*value)
    body += I(1) + s(technique) + I(0, 1) + s('') + I(0, 0, 1) + B(0, 0, 0)
    return b'MGFX' + B(10, 0) + struct.pack('<I', zlib.crc32(body)) + body + b'MGFX'


READERS = ['Model', 'String', 'VertexBuffer', 'VertexDeclaration', 'IndexBuffer', 'Effect']


def model(name, positions, indices, fx):
    """XNB of a Model: one bone, one mesh, one part; position-only vertices, 16-bit indices."""
    def r(reader): return n7(READERS.index(reader) + 1)
    lo, hi = [min(p[i] for p in positions) for i in range(3)], [max(p[i] for p in positions) for i in range(3)]
    centre = [(a + b) / 2 for a, b in zip(lo, hi)]
    radius = max(math.dist(centre, p) for p in positions)
    body = (r('Model') + I(1) + r('String') + s(name) + F(*IDENTITY) + B(0) + I(0)
            + I(1) + r('String') + s(name) + B(1) + F(*centre, radius) + B(0)
            + I(1) + I(0, len(positions), 0, len(indices) // 3) + B(0) + B(1, 2, 3)
            + B(1) + B(0))
    shared = (r('VertexBuffer') + I(12, 1, 0, 2, 0, 0, len(positions)) + F(*sum(positions, ()))
              + r('IndexBuffer') + B(1) + I(2 * len(indices)) + struct.pack('<%dH' % len(indices), *indices)
              + r('Effect') + I(len(fx)) + fx)
    head = n7(len(READERS)) + b''.join(s('Microsoft.Xna.Framework.Content.%sReader, MonoGame.Framework' % t) + I(0) for t in READERS)
    data = head + n7(3) + body + shared
    return b'XNBd' + B(5, 0) + I(10 + len(data)) + data


def write(path, data):
    path = os.path.join(CONTENT, path)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


h = WATER_HALF_SIZE
water = model('WaterPlane', [(-h, 0, -h), (h, 0, -h), (h, 0, h), (-h, 0, h)], [0, 1, 2, 0, 2, 3], effect(
    'Water', WVP + [(1, 3, 'CameraPosition', 1, 3, (0, 0, 0)), (0, 1, 'EnableReflection', 1, 1, (0,)),
                    (3, 7, 'ReflectTexture', 0, 0, ())],
    [WVP_BUFFER, ('ps_uniforms_vec4', 32, [(3, 0), (4, 16)])],
    (WATER_VS, [], [0], [('vs_v0', 0, 0)]), (WATER_PS, [('ps_s0', 5)], [1], [])))
for world in WORLDS:
    for weather in WEATHERS:
        write('Models/%s/Weather/%s/WaterPlane.xnb' % (world, weather), water)

# Three turns of a ribbon 0.05 high, rising from 0 to 1 round the unit circle.
SEGMENTS, TURNS, BAND = 96, 3, 0.05
spiral, strip = [], []
for i in range(SEGMENTS + 1):
    a, y = i * TURNS * 2 * math.pi / SEGMENTS, i * (1 - BAND) / SEGMENTS
    spiral += [(math.cos(a), y, math.sin(a)), (math.cos(a), y + BAND, math.sin(a))]
for b in range(0, 2 * SEGMENTS, 2):
    strip += [b, b + 2, b + 1, b + 1, b + 2, b + 3]
write('Models/Common/ThermalSpiral.xnb', model('ThermalSpiral', spiral, strip, effect(
    'HardwareInstancing', WVP, [WVP_BUFFER],
    (THERMAL_VS, [], [0], [('vs_v0', 0, 0)] + [('vs_v%d' % (i + 1), 7, i) for i in range(4)] + [('vs_v5', 1, 0)]),
    (THERMAL_PS, [], [], []))))
