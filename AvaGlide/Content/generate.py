#!/usr/bin/env python3
"""Writes AvaGlide's generated placeholder content beside this file; Content.mgcb builds or copies it.

- Placeholders/*.png: blank placeholder art (solid colours; sizes only where layouts read them).
- Models/**/*.xnb: placeholder models and the level data (locator models) as MonoGame DesktopGL
  model files with BasicEffect materials. mgcb's model importers all go through Assimp, whose
  bundled native library needs glibc 2.38 and does not load on Debian 12, so the models are
  written here directly.
- Models/<World>/Props/Rock_Collision.xnb: the rocks' collision (Model.Tag, a List<CollisionMesh> of
  CollisionMeshTypes), read by MonoGame's list and reflective readers.
- Textures/HUD/SpriteSheet.xnb, textures/HUD/CompassSpriteSheet.xnb, Animations/*.xnb and the
  SunBurn Lights/Environment per world and weather: data for the readers of the stand-ins in
  stubs/ (SpriteSheetRuntime, CustomAvatarAnimation through MonoGame's reflective reader, SunBurn).

Placement conventions (those of the code that reads the locators): a locator's bone transform
is applied after RotX(pi/2), so locator bones carry RotX(-pi/2) to stand upright in the game's
Y-up frame; GliderStart's rotation is re-based by RotX(-pi/2)*RotY(pi) (World.LoadBaseContent)
and its scale X is the launch speed factor; a Thermal's scale X is its radius and scale Z its
height; scale X of rings, stars, clocks and platforms is their radius.
Run: python3 generate.py
"""
import math, os, struct, zlib

HERE = os.path.dirname(os.path.abspath(__file__))
WORLDS = ["Red Rock Ravine", "Whistling Ridge", "Frostbite Spire"]
WEATHERS = ["Day", "Sunset", "Night"]


def write(rel, data):
    path = os.path.join(HERE, rel)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)


def png(w, h, rgba):
    raw = b"".join(b"\0" + bytes(rgba) * w for _ in range(h))
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw, 9)) + chunk(b"IEND", b""))


# ---- matrices (XNA row-vector convention: v * M, translation in the last row)
def mul(*ms):
    r = ms[0]
    for b in ms[1:]:
        r = [[sum(r[i][k] * b[k][j] for k in range(4)) for j in range(4)] for i in range(4)]
    return r


def scale(x, y=None, z=None):
    y = x if y is None else y
    z = x if z is None else z
    return [[x, 0, 0, 0], [0, y, 0, 0], [0, 0, z, 0], [0, 0, 0, 1]]


def rot_x(a):
    c, s = math.cos(a), math.sin(a)
    return [[1, 0, 0, 0], [0, c, s, 0], [0, -s, c, 0], [0, 0, 0, 1]]


def rot_y(a):
    c, s = math.cos(a), math.sin(a)
    return [[c, 0, -s, 0], [0, 1, 0, 0], [s, 0, c, 0], [0, 0, 0, 1]]


def rot_z(a):
    c, s = math.cos(a), math.sin(a)
    return [[c, s, 0, 0], [-s, c, 0, 0], [0, 0, 1, 0], [0, 0, 0, 1]]


def trans(x, y, z):
    return [[1, 0, 0, 0], [0, 1, 0, 0], [0, 0, 1, 0], [x, y, z, 1]]


# ---- meshes: vertices (position, normal, uv). Given a centre, a triangle is turned to face away
# from it (towards it if inward); without one it is taken as counter-clockwise seen from its front.
class Mesh:
    def __init__(self):
        self.v, self.i = [], []

    def tri(self, a, b, c, centre=None, inward=False):
        n = cross(sub(b, a), sub(c, a))
        if centre is not None:
            g = sub(((a[0] + b[0] + c[0]) / 3, (a[1] + b[1] + c[1]) / 3, (a[2] + b[2] + c[2]) / 3), centre)
            if (n[0] * g[0] + n[1] * g[1] + n[2] * g[2] < 0) != inward:
                b, c, n = c, b, (-n[0], -n[1], -n[2])
        n = norm(n)
        base = len(self.v)
        for p in (a, c, b):  # stored clockwise: MonoGame culls counter-clockwise faces
            self.v.append((p, n, (0.0, 0.0)))
        self.i += [base, base + 1, base + 2]

    def quad(self, a, b, c, d, centre=None, inward=False):
        self.tri(a, b, c, centre, inward)
        self.tri(a, c, d, centre, inward)


def sub(a, b): return (a[0] - b[0], a[1] - b[1], a[2] - b[2])
def cross(a, b): return (a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0])


def norm(a):
    l = math.sqrt(a[0] ** 2 + a[1] ** 2 + a[2] ** 2) or 1.0
    return (a[0] / l, a[1] / l, a[2] / l)


def box(m, c, s):
    x0, y0, z0 = (c[k] - s[k] / 2 for k in range(3))
    x1, y1, z1 = (c[k] + s[k] / 2 for k in range(3))
    for q in [((x0, y0, z1), (x1, y0, z1), (x1, y1, z1), (x0, y1, z1)), ((x0, y0, z0), (x1, y0, z0), (x1, y1, z0), (x0, y1, z0)),
              ((x1, y0, z0), (x1, y1, z0), (x1, y1, z1), (x1, y0, z1)), ((x0, y0, z0), (x0, y1, z0), (x0, y1, z1), (x0, y0, z1)),
              ((x0, y1, z0), (x1, y1, z0), (x1, y1, z1), (x0, y1, z1)), ((x0, y0, z0), (x1, y0, z0), (x1, y0, z1), (x0, y0, z1))]:
        m.quad(*q, centre=c)


def cylinder(m, r, a0, a1, seg=16, axis="y"):
    """Closed cylinder of radius r from a0 to a1 along the Y (or Z) axis."""
    f = (lambda u, w, a: (u, a, w)) if axis == "y" else (lambda u, w, a: (u, w, a))
    c = f(0, 0, (a0 + a1) / 2)
    for k in range(seg):
        t0, t1 = 2 * math.pi * k / seg, 2 * math.pi * (k + 1) / seg
        p0, p1 = (r * math.cos(t0), r * math.sin(t0)), (r * math.cos(t1), r * math.sin(t1))
        m.quad(f(*p0, a0), f(*p1, a0), f(*p1, a1), f(*p0, a1), centre=c)
        m.tri(f(0, 0, a1), f(*p0, a1), f(*p1, a1), centre=c)
        m.tri(f(0, 0, a0), f(*p1, a0), f(*p0, a0), centre=c)


def torus(m, R, r, seg=24, sides=6):
    """Ring around the Z axis (its hole faces Z)."""
    def p(i, j):
        u, v = 2 * math.pi * i / seg, 2 * math.pi * j / sides
        d = R + r * math.cos(v)
        return (d * math.cos(u), d * math.sin(u), r * math.sin(v))
    for i in range(seg):
        u = 2 * math.pi * (i + 0.5) / seg
        for j in range(sides):
            m.quad(p(i, j), p(i + 1, j), p(i + 1, j + 1), p(i, j + 1), centre=(R * math.cos(u), R * math.sin(u), 0))


def star(m, outer=1.0, inner=0.45, depth=0.2):
    """Five-pointed star in the XY plane, depth along Z."""
    pts = [((outer if k % 2 == 0 else inner) * math.sin(math.pi * k / 5),
            (outer if k % 2 == 0 else inner) * math.cos(math.pi * k / 5)) for k in range(10)]
    d, o = depth / 2, (0, 0, 0)
    for k in range(10):
        (x0, y0), (x1, y1) = pts[k], pts[(k + 1) % 10]
        m.tri((0, 0, d), (x0, y0, d), (x1, y1, d), centre=o)
        m.tri((0, 0, -d), (x0, y0, -d), (x1, y1, -d), centre=o)
        m.quad((x0, y0, -d), (x0, y0, d), (x1, y1, d), (x1, y1, -d), centre=o)


def sphere(m, r, seg=16, rings=8, inward=False):
    def p(i, j):
        u, v = 2 * math.pi * i / seg, math.pi * j / rings
        return (r * math.sin(v) * math.cos(u), r * math.cos(v), r * math.sin(v) * math.sin(u))
    for i in range(seg):
        for j in range(rings):
            a, b, c, d = p(i, j), p(i, j + 1), p(i + 1, j + 1), p(i + 1, j)
            if j > 0:
                m.tri(a, b, d, (0, 0, 0), inward)
            if j < rings - 1:
                m.tri(b, c, d, (0, 0, 0), inward)


# ---- terrain: one height function for every world; its triangles are also its collision
TERRAIN_SIZE, TERRAIN_CELLS = 6400.0, 32


def height(x, z):
    return 25 + 60 * math.sin(x / 470) * math.cos(z / 610) + 4e-5 * (x * x + z * z)


def terrain():
    m, n, c = Mesh(), TERRAIN_CELLS, TERRAIN_SIZE / TERRAIN_CELLS
    pos = lambda i, j: (-TERRAIN_SIZE / 2 + i * c, height(-TERRAIN_SIZE / 2 + i * c, -TERRAIN_SIZE / 2 + j * c),
                        -TERRAIN_SIZE / 2 + j * c)
    for j in range(n + 1):
        for i in range(n + 1):
            l, r, d, u = pos(i - 1, j), pos(i + 1, j), pos(i, j - 1), pos(i, j + 1)
            m.v.append((pos(i, j), norm(cross(sub(u, d), sub(r, l))), (i / 4.0, j / 4.0)))
    for j in range(n):
        for i in range(n):
            a, b = j * (n + 1) + i, (j + 1) * (n + 1) + i
            m.i += [a, a + 1, b + 1, a, b + 1, b]  # clockwise seen from above
    return m


# ---- MonoGame .xnb writing (ModelReader, BasicEffectReader and the buffer readers)
READERS = ["ModelReader", "StringReader", "VertexBufferReader", "VertexDeclarationReader",
           "IndexBufferReader", "BasicEffectReader"]


def v7(n):
    out = b""
    while n >= 0x80:
        out += bytes([n & 0x7F | 0x80])
        n >>= 7
    return out + bytes([n])


def sstr(s):
    b = s.encode("utf-8")
    return v7(len(b)) + b


def xnb(readers, body):
    data = v7(len(readers)) + b"".join(sstr(r) + struct.pack("<i", 0) for r in readers) + body
    return b"XNBd" + bytes([5, 0]) + struct.pack("<I", len(data) + 10) + data


def floats(*f):
    return struct.pack("<%df" % len(f), *f)


def vertex_buffer(m):
    decl = struct.pack("<ii", 32, 3) + struct.pack("<12i", 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0)
    data = b"".join(floats(*p, *n, *uv) for p, n, uv in m.v)
    return v7(3) + decl + struct.pack("<I", len(m.v)) + data


def index_buffer(m):
    assert len(m.v) < 65536
    return v7(5) + b"\1" + struct.pack("<i", 2 * len(m.i)) + struct.pack("<%dH" % len(m.i), *m.i)


def basic_effect(rgb, alpha=1.0):
    return v7(6) + b"\0" + floats(*rgb, 0, 0, 0, 0.1, 0.1, 0.1, 16.0, alpha) + b"\0"


def sphere_of(m):
    lo = [min(p[k] for p, _, _ in m.v) for k in range(3)]
    hi = [max(p[k] for p, _, _ in m.v) for k in range(3)]
    c = [(lo[k] + hi[k]) / 2 for k in range(3)]
    return c + [max(math.dist(c, p) for p, _, _ in m.v)]


def model(meshes, bones=None, tag=None):
    """meshes: [(name, bone index, Mesh or None (= the shared first mesh), rgb)]; bones: [(name, matrix)]
    under a root bone 0. Without bones, each mesh gets its own identity bone. tag: (its readers, listed
    after the model's own, and the Model.Tag written with them)."""
    if bones is None:
        bones = [(name, scale(1)) for name, _, _, _ in meshes]
        meshes = [(name, k + 1, m, rgb) for k, (name, _, m, rgb) in enumerate(meshes)]
    bones = [("Root", scale(1))] + bones
    ref = lambda k: bytes([k + 1])
    out = struct.pack("<I", len(bones))
    for name, mat in bones:
        out += v7(2) + sstr(name) + floats(*[x for row in mat for x in row])
    out += ref(-1) + struct.pack("<I", len(bones) - 1) + b"".join(ref(k) for k in range(1, len(bones)))
    for k in range(1, len(bones)):
        out += ref(0) + struct.pack("<I", 0)
    shared, first = [], None
    out += struct.pack("<i", len(meshes))
    for name, bone, m, rgb in meshes:
        if m is None:
            m, res = first
        else:
            res = len(shared)
            shared += [vertex_buffer(m), index_buffer(m), basic_effect(rgb)]
            first = first or (m, res)
        out += v7(2) + sstr(name) + ref(bone) + floats(*sphere_of(m)) + v7(0) + struct.pack("<i", 1)
        out += struct.pack("<4i", 0, len(m.v), 0, len(m.i) // 3) + v7(0)
        out += v7(res + 1) + v7(res + 2) + v7(res + 3)
    out += ref(0) + (tag[1] if tag else v7(0))
    body = v7(len(shared)) + v7(1) + out + b"".join(shared)
    return xnb(["Microsoft.Xna.Framework.Content." + r for r in READERS + (tag[0] if tag else [])], body)


def single(m, rgb, name="Mesh"):
    return model([(name, 0, m, rgb)])


# ---- prop collision: Model.Tag as List<CollisionMesh> (CollisionMeshTypes) for MonoGame's list and reflective readers
COLLISION_SCALE = 0.2  # AvaGlide.COLLISION_SCALE: the engine scales the points by the instance's scale only
COLLISION_READERS = ["ListReader`1[[CollisionMeshTypes.CollisionMesh, CollisionMeshTypes]]",
                     "ReflectiveReader`1[[CollisionMeshTypes.CollisionMesh, CollisionMeshTypes]]",
                     "ReflectiveReader`1[[CollisionMeshTypes.ConvexHullCollision, CollisionMeshTypes]]",
                     "ReflectiveReader`1[[CollisionMeshTypes.TriangleListCollision, CollisionMeshTypes]]",
                     "ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]", "Vector3Reader",
                     "ListReader`1[[System.Int32, System.Private.CoreLib]]", "Int32Reader"]


def collision(m):
    """The mesh's hull (ConvexHullCollision) and its faces (TriangleListCollision), in collision units."""
    ref = lambda k: v7(len(READERS) + k + 1)  # COLLISION_READERS[k], after the model's own readers
    points = ref(4) + struct.pack("<i", len(m.v)) + b"".join(floats(*(c * COLLISION_SCALE for c in p)) for p, _, _ in m.v)
    return COLLISION_READERS, (ref(0) + struct.pack("<i", 2) + ref(2) + points + ref(3) + points
                               + ref(6) + struct.pack("<i", len(m.i)) + struct.pack("<%di" % len(m.i), *m.i))


# ---- level data: locator models
def upright(s, yaw, x, y, z):
    """Bone for a locator read after RotX(pi/2): comes out as Scale*RotY(yaw)*Translation."""
    return mul(scale(s), rot_x(-math.pi / 2), rot_y(yaw), trans(x, y, z))


def glider_start(x, y, z, yaw=0.0, speed=0.8):
    # World.LoadBaseContent turns this into RotX(-pi/2)*RotY(pi)*rotation, which is then RotY(yaw).
    return ("GliderStart", mul(scale(speed), rot_y(math.pi), rot_x(math.pi / 2), rot_y(yaw), trans(x, y, z)))


def thermals(*spots):
    return [("Thermal%02d" % (k + 1), mul(scale(r, r, h), trans(x, height(x, z) - 20, z)))
            for k, (x, z, r, h) in enumerate(spots)]


def course(n, amp, waves, y0, y1, z0=-1500.0, z1=1500.0):
    """n points along an S-curve heading +Z, with their headings (yaw)."""
    pts = []
    for k in range(n):
        t = k / (n - 1)
        x, z, y = amp * math.sin(2 * math.pi * waves * t), z0 + (z1 - z0) * t, y0 + (y1 - y0) * t
        dx = amp * 2 * math.pi * waves * math.cos(2 * math.pi * waves * t)
        pts.append((x, y, z, math.atan2(dx, z1 - z0)))
    return pts


def ring_rush(n, radius, amp, waves, y0, y1):
    locs = []
    for k, (x, y, z, yaw) in enumerate(course(n, amp, waves, y0, y1)):
        name = "CheckpointRing_%d" if k % 3 == 0 or k == n - 1 else "Ring_%d"
        locs.append((name % (k + 1), upright(radius, yaw, x, y, z)))
    x, y, z, yaw = course(n, amp, waves, y0, y1)[0]
    return [glider_start(x - 300 * math.sin(yaw), y - 15, z - 300 * math.cos(yaw), yaw)] + locs


def clocks(*spots):
    return [("Clock%02d" % (k + 1), upright(25, 0, x, y, z)) for k, (x, y, z) in enumerate(spots)]


def delivery(spots):
    # Platform tops stand 200 above the ground; their pillars (5 x scale) reach into it.
    return [glider_start(0, 850, -1900)] + [
        ("Platform%02d" % (k + 1), upright(70, 0, x, height(x, z) + 200, z)) for k, (x, z) in enumerate(spots)
    ] + clocks((150, 650, -1000), (-250, 520, 300), (100, 420, 1300))


def collector():
    locs = [glider_start(0, 860, -1850)]
    for k, (x, y, z, yaw) in enumerate(course(36, 450, 1.5, 800, 280, -1500, 1800)):
        kind = "Gold" if k % 6 == 5 else "Silver" if k % 3 == 2 else "Bronze"
        for side in ((0,) if kind != "Bronze" else (-45, 45)):
            locs.append(("%s%02d%s" % (kind, k + 1, "ab"[side > 0] if side else ""),
                         upright(18, yaw, x + side * math.cos(yaw), y, z - side * math.sin(yaw))))
    return locs + clocks((-300, 700, -600), (420, 560, 200), (-380, 450, 900), (300, 330, 1500))


COMMON = [("OrbitCameraStart", trans(700, 650, -1300))]
SIDE_THERMALS = thermals((-700, -600, 160, 1000), (650, 600, 160, 1000))
EVENTS = {
    "Free Flight": [glider_start(0, 800, -1500)] + thermals(
        (0, -300, 180, 1050), (-900, 700, 160, 1000), (900, 900, 160, 1000), (300, -1400, 150, 950)),
    "Nov Ring Rush": ring_rush(13, 45, 120, 1, 800, 360) + SIDE_THERMALS,
    "Int Ring Rush": ring_rush(16, 35, 250, 1, 800, 320) + SIDE_THERMALS,
    "Pro Ring Rush": ring_rush(19, 28, 300, 1.5, 820, 280) + SIDE_THERMALS,
    "Delivery": delivery([(-200, -800), (250, -150), (-150, 500), (200, 1150)]) + SIDE_THERMALS,
    "Collector": collector() + SIDE_THERMALS,
    "Co-op Ring Rush": ring_rush(16, 40, 200, 1, 800, 320) + SIDE_THERMALS,
    "Co-op Delivery": delivery([(-200, -800), (250, -150), (-150, 500), (200, 1150), (-300, 1700)]) + SIDE_THERMALS,
    "Co-op Collector": collector() + SIDE_THERMALS,
}
PROPS = [("Rock%02d" % (k + 1), upright(40, k, x, height(x, z) - 5, z))
         for k, (x, z) in enumerate([(-1300, -900), (-1500, 300), (1300, -400), (1450, 1100), (-1100, 1600), (900, -1700)])]


def locators(locs):
    marker = Mesh()
    marker.tri((0, 0, 0), (1, 0, 0), (0, 1, 0))
    for name, mat in locs:  # level data sanity: everything flies above the ground
        x, y, z = mat[3][:3]
        assert name.startswith(("Thermal", "Rock", "Platform")) or y > height(x, z) + 100, name
    return model([(name, k + 1, marker if k == 0 else None, (1, 1, 1)) for k, (name, _) in enumerate(locs)],
                 [(name, mat) for name, mat in locs])


# ---- data files for the stand-ins' readers (stubs/SpriteSheetRuntime, stubs/SunBurn, stubs/CustomAvatarAnimation)
def texture(w, h, pixel):
    """Embedded Texture2D (Color, one level); pixel(x, y) gives premultiplied RGBA."""
    data = b"".join(bytes(pixel(x, y)) for y in range(h) for x in range(w))
    return struct.pack("<5i", 0, w, h, 1, len(data)) + data


def sprite_sheet(tex, sprites):
    body = v7(0) + v7(1) + v7(2) + tex + struct.pack("<i", len(sprites))
    body += b"".join(sstr(name) + struct.pack("<4i", *rect) for name, rect in sprites)
    return xnb(["SpriteSheetRuntime.SpriteSheetReader, Stubs", "Microsoft.Xna.Framework.Content.Texture2DReader"], body)


def hud_sheet():
    # White icons and bars (tinted when drawn), a black and a dark panel block.
    def pixel(x, y):
        return (0, 0, 0, 255) if x >= 32 and y < 16 else (40, 40, 40, 255) if y >= 32 else (255,) * 4
    icon = (0, 0, 24, 24)
    names = ["medals_none", "medals_bronze", "medals_silver", "medals_gold", "medals_platinum",
             "speed", "stalling", "crate", "ring", "star", "clock"]
    return sprite_sheet(texture(64, 48, pixel), [(n, icon) for n in names] + [
        ("speed_bar", (0, 0, 8, 24)), ("stalling_bar", (0, 0, 8, 24)), ("colour_white", (0, 0, 4, 4)),
        ("colour_black", (32, 0, 4, 4))] + [("panel_" + p, (0, 32, 16, 16)) for p in "tl t tr l c r bl b br".split()])


def compass_sheet():
    # A quarter of the ring (its centre at the corner; the HUD turns four copies), an arrow and a
    # target box, 64 pixels each.
    def pixel(x, y):
        if x < 64:
            on = 56 <= math.hypot(x - 63.5, y - 63.5) <= 63
        elif x < 128:
            on = 8 <= y <= 56 and abs(x - 95.5) <= (y - 8) / 2
        else:
            on = min(x - 128, y, 191 - x, 63 - y) < 4
        return (255,) * 4 if on else (0,) * 4
    return sprite_sheet(texture(192, 64, pixel), [("compass_ring", (0, 0, 64, 64))] + [
        ("compass_arrow%d" % k, (64, 0, 64, 64)) for k in (1, 2)] + [("compass_target%d" % k, (128, 0, 64, 64)) for k in (1, 2)])


def animation(name, bone0):
    """CustomAvatarAnimationData (MonoGame's reflective reader): Name, Length, Keyframes
    (Bone, Time, Transform); one key frame turns the root bone to the animation's pose."""
    readers = ["Microsoft.Xna.Framework.Content.ReflectiveReader`1[[CustomAvatarAnimation.CustomAvatarAnimationData, Stubs]]",
               "Microsoft.Xna.Framework.Content.StringReader", "Microsoft.Xna.Framework.Content.TimeSpanReader",
               "Microsoft.Xna.Framework.Content.ListReader`1[[CustomAvatarAnimation.Keyframe, Stubs]]",
               "Microsoft.Xna.Framework.Content.ReflectiveReader`1[[CustomAvatarAnimation.Keyframe, Stubs]]",
               "Microsoft.Xna.Framework.Content.Int32Reader", "Microsoft.Xna.Framework.Content.MatrixReader"]
    second = 10 ** 7
    key = v7(5) + struct.pack("<iq", 0, 0) + floats(*[x for row in bone0 for x in row])
    body = v7(0) + v7(1) + v7(2) + sstr(name) + struct.pack("<q", second) + v7(4) + struct.pack("<i", 1) + key
    return xnb(readers, body)


def main():
    for name, (w, h, rgba) in {
        "white": (4, 4, (255, 255, 255, 255)), "blank": (4, 4, (255, 255, 255, 255)), "black": (4, 4, (0, 0, 0, 255)),
        "panel": (4, 4, (96, 96, 96, 160)), "button": (48, 48, (160, 160, 160, 255)),
        "medal": (128, 128, (200, 170, 60, 255)), "tile": (256, 256, (96, 112, 128, 255)),
        "event": (128, 128, (96, 112, 128, 255)),
        "page": (800, 320, (96, 112, 128, 255)), "logo": (512, 256, (128, 128, 128, 160)),
        "titlebar": (600, 60, (64, 64, 64, 160)), "infobar": (4, 48, (64, 64, 64, 160)),
        "silhouette": (128, 256, (128, 128, 128, 200)),
    }.items():
        write("Placeholders/%s.png" % name, png(w, h, rgba))

    write("Textures/HUD/SpriteSheet.xnb", hud_sheet())
    write("textures/HUD/CompassSpriteSheet.xnb", compass_sheet())
    for name, pose in [("idle", scale(1)), ("left_turn", rot_z(0.3)), ("right_turn", rot_z(-0.3)),
                       ("dive", rot_x(0.3)), ("climb", rot_x(-0.3))]:
        write("Animations/%s.xnb" % name, animation(name, pose))

    glider = Mesh()  # nose towards -Z (drawn turned by pi)
    box(glider, (0, 0, 0), (0.3, 0.35, 2.6))
    box(glider, (0, 0.15, -0.2), (4.0, 0.05, 0.6))
    box(glider, (0, 0.1, 1.15), (1.2, 0.04, 0.3))
    box(glider, (0, 0.35, 1.2), (0.05, 0.5, 0.3))
    for name in ("Glider", "GliderGhost"):
        write("Models/Vehicles/GliderStandard/%s.xnb" % name, single(glider, (0.9, 0.9, 0.95), name))
    crate, gull, watch, ring, arrows, platform, pillar, rock, star_ = (Mesh() for _ in range(9))
    box(crate, (0, 0, 0), (1, 1, 1))
    gull.tri((0, 0, -0.3), (-0.6, 0.15, 0.1), (0, 0, 0.2))
    gull.tri((0, 0, -0.3), (0, 0, 0.2), (0.6, 0.15, 0.1))
    gull.tri((0, 0, -0.3), (0, 0, 0.2), (-0.6, 0.15, 0.1))
    gull.tri((0, 0, -0.3), (0.6, 0.15, 0.1), (0, 0, 0.2))
    cylinder(watch, 1.0, -0.12, 0.12, axis="z")
    box(watch, (0, 1.1, 0), (0.2, 0.3, 0.2))
    torus(ring, 1.0, 0.08)
    for k in range(4):
        a, r = math.pi / 2 * k, 1.25
        c, s = math.cos(a), math.sin(a)
        p = lambda u, v: (c * u - s * v, s * u + c * v, 0)
        arrows.tri(p(r, 0.12), p(r, -0.12), p(r - 0.15, 0))
        arrows.tri(p(r, 0.12), p(r - 0.15, 0), p(r, -0.12))
    cylinder(platform, 1.0, 0.0, 0.2)
    cylinder(pillar, 0.15, -5.0, 0.0, seg=8)
    box(rock, (0, 0.4, 0), (1.6, 1.0, 1.2))
    star(star_)
    for name, m, rgb in [("Crate", crate, (0.6, 0.45, 0.25)), ("Gull", gull, (0.95, 0.95, 0.95)),
                         ("Stopwatch", watch, (0.8, 0.8, 0.9)), ("CheckpointRing", ring, (1.0, 0.5, 0.1)),
                         ("RingArrows", arrows, (0.2, 1.0, 0.2)), ("TargetPlatform", platform, (0.9, 0.9, 0.9)),
                         ("TargetPillar", pillar, (0.5, 0.5, 0.5)), ("StarGold", star_, (1.0, 0.85, 0.2)),
                         ("StarSilver", star_, (0.8, 0.8, 0.85)), ("StarBronze", star_, (0.7, 0.45, 0.2))]:
        write("Models/Common/%s.xnb" % name, single(m, rgb, name))

    land, sky = terrain(), Mesh()
    sphere(sky, 150.0, inward=True)
    for w, world in enumerate(WORLDS):
        write("Models/%s/Terrain/Terrain.xnb" % world,
              single(land, [(0.7, 0.4, 0.3), (0.4, 0.6, 0.3), (0.85, 0.9, 0.95)][w], "Terrain"))
        write("Models/%s/Terrain/Props.xnb" % world, locators(PROPS))
        write("Models/%s/Props/Rock.xnb" % world, single(rock, (0.5, 0.45, 0.4), "Rock"))
        write("Models/%s/Props/Rock_Collision.xnb" % world, model([("Rock", 0, rock, (0.5, 0.45, 0.4))], tag=collision(rock)))
        for event, locs in EVENTS.items():
            write("Models/%s/GameItems/%s.xnb" % (world, event), locators(locs + COMMON))
        for weather, rgb in zip(WEATHERS, [(0.5, 0.7, 1.0), (1.0, 0.6, 0.4), (0.1, 0.1, 0.25)]):
            path = "Models/%s/Weather/%s/" % (world, weather)
            write(path + "SkySphere.xnb", single(sky, rgb, "SkySphere"))
            write(path + "Lights.xnb", xnb(["SynapseGaming.LightingSystem.Rendering.SceneReader, Stubs"], v7(0) + v7(1)))
            write(path + "Environment.xnb", xnb(["SynapseGaming.LightingSystem.Core.SceneEnvironmentReader, Stubs"],
                                                v7(0) + v7(1) + floats(10000.0)))  # VisibleDistance: the far plane


if __name__ == "__main__":
    main()
