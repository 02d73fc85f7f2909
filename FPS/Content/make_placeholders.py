#!/usr/bin/env python3
"""Writes the blank placeholder sources (PNG, WAV, OBJ/MTL, DDS, XML, .spritefont) and Content.mgcb
beside this file. Run it, then build with mgcb (see the README)."""
import math
import os, struct, wave, zlib

ROOT = os.path.dirname(os.path.abspath(__file__))


def out(name, data):
    path = os.path.join(ROOT, name)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb' if isinstance(data, bytes) else 'w') as f:
        f.write(data)


def png(name, w, h, pixel):
    """pixel(x, y) -> (r, g, b, a)."""
    rows = b''.join(b'\0' + b''.join(bytes(pixel(x, y)) for x in range(w)) for y in range(h))
    chunk = lambda t, d: struct.pack('>I', len(d)) + t + d + struct.pack('>I', zlib.crc32(t + d))
    out(name, b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 6, 0, 0, 0))
        + chunk(b'IDAT', zlib.compress(rows, 9)) + chunk(b'IEND', b''))


def flat(name, w, h, rgba):
    png(name, w, h, lambda x, y: rgba)


def wav(name, seconds):
    path = os.path.join(ROOT, name)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with wave.open(path, 'wb') as f:
        f.setnchannels(1)
        f.setsampwidth(2)
        f.setframerate(22050)
        f.writeframes(b'\0\0' * int(22050 * seconds))


COLORS = {'grey': (0.5, 0.5, 0.5), 'dark': (0.15, 0.15, 0.15), 'wood': (0.45, 0.3, 0.15),
          'gold': (1, 0.8, 0.1), 'red': (0.9, 0.1, 0.1), 'white': (0.95, 0.95, 0.95),
          'cyan': (0.2, 0.8, 1), 'yellow': (1, 0.9, 0.2), 'green': (0.2, 0.7, 0.2),
          'blue': (0.2, 0.3, 0.9), 'purple': (0.6, 0.2, 0.8), 'floor': (0.4, 0.45, 0.4),
          'wall': (0.7, 0.65, 0.55), 'block': (0.6, 0.35, 0.3), 'step': (0.3, 0.4, 0.7),
          'slab': (0.55, 0.55, 0.6), 'shadow': (0.05, 0.05, 0.05)}
NORMALS = [(-1, 0, 0), (1, 0, 0), (0, -1, 0), (0, 1, 0), (0, 0, -1), (0, 0, 1)]
# Corner indices (bit 0 = x max, bit 1 = y max, bit 2 = z max) of each face, counter-clockwise seen from outside.
FACES = [(0, 4, 6, 2), (1, 3, 7, 5), (0, 1, 5, 4), (2, 6, 7, 3), (0, 2, 3, 1), (4, 5, 7, 6)]


def obj(name, boxes, quad=None):
    """boxes: [(material, (x0, y0, z0), (x1, y1, z1))]; quad: (material, half size, y) facing up."""
    lines = ['mtllib %s' % os.path.relpath('colors.mtl', os.path.dirname(name) or '.')]
    lines += ['vn %d %d %d' % n for n in NORMALS]
    v = 0
    for i, (mat, lo, hi) in enumerate(boxes):
        lines += ['o box%d' % i, 'usemtl ' + mat]
        lines += ['v %g %g %g' % ((lo, hi)[c & 1][0], (lo, hi)[c >> 1 & 1][1], (lo, hi)[c >> 2 & 1][2]) for c in range(8)]
        lines += ['f ' + ' '.join('%d//%d' % (v + c + 1, n + 1) for c in face) for n, face in enumerate(FACES)]
        v += 8
    if quad:
        mat, s, y = quad
        lines += ['o quad', 'usemtl ' + mat] + ['v %g %g %g' % (x, y, z) for x, z in ((-s, -s), (-s, s), (s, s), (s, -s))]
        lines += ['f %d//4 %d//4 %d//4 %d//4' % (v + 1, v + 2, v + 3, v + 4)]
    out(name, '\n'.join(lines) + '\n')


def box(mat, x0, y0, z0, x1, y1, z1):
    return (mat, (x0, y0, z0), (x1, y1, z1))


def font(name, size, bold=False):
    ttf = '/usr/share/fonts/truetype/dejavu/DejaVuSans%s.ttf' % ('-Bold' if bold else '')
    out(name, '''<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">
  <Asset Type="Graphics:FontDescription">
    <FontName>%s</FontName><Size>%d</Size><Spacing>0</Spacing><UseKerning>true</UseKerning>
    <Style>Regular</Style><DefaultCharacter>?</DefaultCharacter>
    <CharacterRegions><CharacterRegion><Start>&#32;</Start><End>&#126;</End></CharacterRegion></CharacterRegions>
  </Asset>
</XnaContent>
''' % (ttf, size))


def dds_cube(name, size, faces):
    """A 32-bit BGRA DDS cube map, one flat colour per face (+X, -X, +Y, -Y, +Z, -Z)."""
    header = struct.pack('<4s7I44x8I5I', b'DDS ', 124, 0x100F, size, size, size * 4, 0, 1,
                         32, 0x41, 0, 32, 0xFF0000, 0xFF00, 0xFF, 0xFF000000, 0x1008, 0xFE00, 0, 0, 0)
    out(name, header + b''.join(bytes((b, g, r, 255)) * size * size for r, g, b in faces))


def animation(name, seconds, poses=()):
    """Keys at 0 and at the length (identity on bone 0), plus (time, bone, x-angle in degrees, drop) poses:
    bone-local turns about X (positive swings a limb forward) that the player blends between."""
    def key(t, bone, degrees=0, drop=0):
        c, s = math.cos(math.radians(degrees)), math.sin(math.radians(degrees))
        return (t, bone, '<Item><Bone>%d</Bone><Time>PT%gS</Time><Transform>1 0 0 0 0 %g %g 0 0 %g %g 0 0 %g 0 1'
                '</Transform></Item>' % (bone, t, c, s, -s, c, -drop))
    ends = [(t, 0) for t in (0, seconds) if not any(p[:2] == (t, 0) for p in poses)]
    keys = ''.join(k[2] for k in sorted([key(*p) for p in ends + list(poses)], key=lambda k: k[:2]))
    out('Avatars/%s.xml' % name, '''<XnaContent xmlns:A="CustomAvatarAnimation">
  <Asset Type="A:CustomAvatarAnimationData">
    <Name>%s</Name><Length>PT%gS</Length>
    <Keyframes>%s</Keyframes>
    <ExpressionKeyframes />
  </Asset>
</XnaContent>
''' % (name, seconds, keys))


def main():
    # Textures.
    png('Aim.png', 32, 32, lambda x, y: (255, 255, 255, 255) if (15 <= x <= 16) != (15 <= y <= 16) and
        (abs(x - 15.5) < 10 and abs(y - 15.5) < 10) else (0, 0, 0, 0))
    flat('Menu/White.png', 1, 1, (255, 255, 255, 255))
    flat('Menu/Loading.png', 1280, 720, (20, 24, 40, 255))
    flat('Menu/Help.png', 1280, 720, (30, 30, 50, 255))
    flat('Menu/TextBackground.png', 168, 50, (0, 0, 0, 160))
    png('Weapons/ScopeLense.png', 1280, 720, lambda x, y: (0, 0, 0, 0 if (x - 640) ** 2 + (y - 360) ** 2 < 300 ** 2 else 255))
    for i, n in enumerate(['SharkAttackDeathmatch', 'ComedyNight', 'AvatarDeathmatch', 'myChristmas',
                           'LighthouseGames', 'Avatar Cannon Reward']):
        flat('Menu/Games/%s.png' % n, 480, 270, (60 + 30 * i, 90, 150 - 15 * i, 255))
    for n in ['QSharkAttackDeathmatch', 'QComedyNight', 'QAvatarDeathmatch', 'myChristmas',
              'LighthouseGamesStudio', 'QAvatarCannon']:
        flat('QRCodes/%s.png' % n, 256, 256, (230, 230, 230, 255))
    flat('Menu/Games/Next.png', 64, 64, (40, 180, 40, 255))
    flat('Menu/Games/Previous.png', 64, 64, (40, 80, 220, 255))
    dds_cube('Level/SunSetSky.dds', 16, [(230, 140, 80), (90, 70, 120), (120, 130, 200),
                                         (60, 50, 50), (250, 170, 90), (110, 90, 140)])

    # Fonts.
    font('Fonts/MessageBox.spritefont', 16)
    font('Fonts/PointsFont.spritefont', 14)
    font('Fonts/HUDFont.spritefont', 20)
    font('Fonts/MenuFont.spritefont', 24)
    font('Fonts/MenuFontMedium.spritefont', 18)
    font('Fonts/ArialBlackMedium.spritefont', 16, bold=True)
    font('Fonts/FPSCounter.spritefont', 10)

    # Sounds: silent mono.
    for n in ['GodMode', 'Health', 'SpeedBoost', 'ChangeGuns1', 'GodModePickup', 'SpeedRunPickup', 'Whoosh1',
              'Kill', 'Hit1', 'Hit/Hit1', 'Hit/Hit2', 'Hit/Hit3', 'ChangeGuns', 'land', 'Spawn', 'Shoot',
              'Reload1', 'ShotgunShoot', 'ShotgunReload', 'CrossbowShoot', 'UziShoot', 'beep', 'Gold',
              'swoosh', 'Back'] + ['Footsteps/Footstep%d' % i for i in range(1, 6)]:
        wav('SFX/%s.wav' % n, 0.2)
    wav('MenuMusic.wav', 3)

    # Models: guns along +Z with the origin at the grip; pickups with the origin at the bottom centre.
    out('colors.mtl', ''.join('newmtl %s\nKd %g %g %g\nKs 0 0 0\nNs 16\n' % ((n,) + c) for n, c in COLORS.items()))
    handgun = [box('dark', -0.03, 0, -0.05, 0.03, 0.06, 0.25), box('dark', -0.025, -0.1, -0.05, 0.025, 0, 0.02)]
    shotgun = [box('wood', -0.03, -0.04, -0.25, 0.03, 0.04, 0.1), box('dark', -0.025, 0, 0.1, 0.025, 0.05, 0.5)]
    uzi = [box('dark', -0.035, 0, -0.05, 0.035, 0.08, 0.25), box('grey', -0.02, -0.04, 0, 0.02, 0, 0.05)]
    crossbow = [box('wood', -0.03, -0.03, -0.1, 0.03, 0.04, 0.4), box('dark', -0.25, 0, 0.33, 0.25, 0.03, 0.37)]
    arrow = box('grey', -0.01, 0.04, -0.05, 0.01, 0.06, 0.45)
    for folder in ('Weapons', 'Avatars'):
        obj(folder + '/HandGunMesh.obj', handgun)
        obj(folder + '/ShotGunMesh.obj', shotgun)
    obj('Weapons/Uzzimesh.obj', uzi)
    obj('Avatars/UzziGunMesh.obj', uzi)
    obj('Weapons/CrossBow.obj', crossbow + [arrow])
    obj('Weapons/CrossBowShot.obj', crossbow)
    obj('Avatars/CrossBowMesh.obj', crossbow)
    obj('Weapons/CrossBowPickup.obj', [box('green', -0.05, 0, -0.3, 0.05, 0.1, 0.3), box('green', -0.3, 0, 0.2, 0.3, 0.05, 0.26)])
    obj('Weapons/GodModeMesh.obj', [box('gold', -0.2, 0, -0.2, 0.2, 0.4, 0.2)])
    obj('Weapons/HealthPickupMesh.obj', [box('white', -0.2, 0, -0.2, 0.2, 0.3, 0.2), box('red', -0.05, 0.3, -0.15, 0.05, 0.32, 0.15)])
    obj('Weapons/SpeedWings.obj', [box('cyan', -0.3, 0.1, -0.08, 0.3, 0.16, 0.08), box('cyan', -0.05, 0, -0.05, 0.05, 0.1, 0.05)])
    obj('Weapons/BulletPickUpMesh.obj', [box('yellow', -0.15, 0, -0.1, 0.15, 0.2, 0.1)])
    obj('Weapons/CrossBowDartArrow.obj', [box('grey', -0.01, -0.01, -0.2, 0.01, 0.01, 0.2)])
    for colour, mat in (('Red', 'red'), ('Blue', 'blue'), ('Yellow', 'yellow'), ('Purple', 'purple')):
        obj('Bullets/BulletMesh%s.obj' % colour, [box(mat, -0.03, -0.03, -0.05, 0.03, 0.03, 0.05)])
    obj('Level/ShadowPlane.obj', [], quad=('shadow', 0.8, 0.01))

    # The level: floor top at y = 0, walls round the edge, blocks, a 0.3 step, and the menu slab whose top is 12.36.
    level = [box('floor', -60, -1, -70, 60, 0, 60),
             box('wall', -60, 0, -70, 60, 4, -69), box('wall', -60, 0, 59, 60, 4, 60),
             box('wall', -60, 0, -69, -59, 4, 59), box('wall', 59, 0, -69, 60, 4, 59),
             box('wall', 20, 0, -5, 21, 3, 5), box('wall', 23, 0, -5, 24, 3, 5), box('wall', -20, 0, 20, 0, 3, 20.5),
             box('block', 5, 0, -10, 7, 2, -8), box('block', -10, 0, 8, -7, 1.5, 11), box('block', 30, 0, -25, 35, 3, -20),
             box('block', 35, 0, 30, 38, 2, 33), box('step', 10, 0, 10, 20, 0.3, 20),
             box('slab', -40, 11.36, -50, 0, 12.36, -15), box('wall', -40, 12.36, -50, 0, 13.36, -49.5),
             box('wall', -40, 12.36, -49.5, -39.5, 13.36, -15), box('block', -34, 12.36, -44, -31, 14.36, -41)]
    level += [box('slab', x, 0, z, x + 2, 11.36, z + 2) for x in (-40, -2) for z in (-50, -17)]
    obj('Level/Level.obj', level)

    # Level/Powerups: spawn points (type 7) look along -(Rotation.X, 0, Rotation.Z), toward the middle.
    items = [('SpawnPoint', (20, 0, 40), (1, 0, 1)), ('SpawnPoint', (-30, 0, 35), (-1, 0, 1)),
             ('SpawnPoint', (40, 0, -45), (1, 0, -1)), ('SpawnPoint', (-50, 0, -5), (-1, 0, -0.5)),
             ('SpawnPoint', (45, 0, 5), (1, 0, 0.3)),
             ('GodMode', (0, 0, 0), (0, 0, 1)), ('Health', (-15, 0, 0), (0, 0, 1)), ('Shotgun', (10, 0, -5), (0, 0, 1)),
             ('Chaingun', (30, 0, 10), (0, 0, 1)), ('SpeedBoost', (-20, 0, 45), (0, 0, 1)), ('Ammo', (45, 0, 20), (0, 0, 1)),
             ('Crossbow', (-5, 0, 30), (0, 0, 1))]
    entries = ''.join('\n      <Item><PowerupType>%s</PowerupType><Position>%g %g %g</Position><Rotation>%g %g %g</Rotation></Item>'
                      % ((t,) + p + r) for t, p, r in items)
    out('Level/Powerups.xml', '<XnaContent xmlns:P="Powerups">\n  <Asset Type="P:Powerups">\n    <PowerupEntities>%s\n'
        '    </PowerupEntities>\n  </Asset>\n</XnaContent>\n' % entries)

    out('Effects/EnvironmentMapping.xml', '<XnaContent xmlns:G="Microsoft.Xna.Framework.Content.Pipeline.Graphics">\n'
        '  <Asset Type="G:BasicMaterialContent"><Textures /><Alpha>1</Alpha><DiffuseColor>1 1 1</DiffuseColor>'
        '<EmissiveColor>0 0 0</EmissiveColor><SpecularColor>0 0 0</SpecularColor><SpecularPower>16</SpecularPower><Texture Null="true" />'
        '<VertexColorEnabled>false</VertexColorEnabled></Asset>\n</XnaContent>\n')

    def stride(length, angle, knee):
        # Hips 2/3 swing opposite ways, knees 5/6 bend, shoulders 11/12 swing against the hips.
        return [(length * i / 4, bone, sign * angle * (0, 1, 0, -1, 0)[i]) for i in range(5)
                for bone, sign in ((2, 1), (3, -1), (12, 1), (11, -1))] + \
               [(length * i / 4, bone, knee * (1 - abs((0, 1, 0, -1, 0)[i]))) for i in range(5) for bone in (5, 6)]
    aim = [(t, 12, 80) for t in (0, 1)]
    crouch = [(t, b, a) for t in (0, 1) for b, a in ((2, 70), (3, 70), (5, -110), (6, -110))] + [(0, 0, 0, 0.45), (1, 0, 0, 0.45)]
    for name, seconds, poses in (('Faint', 1.5, [(1.5, 0, -90, 0.8)]), ('Run', 0.8, stride(0.8, 45, -60)),
                                 ('walk', 1, stride(1, 25, -20)), ('Shooting', 0.5, aim), ('CrouchForward', 1, crouch),
                                 ('HandGunPos', 1, aim), ('UzziPos', 1, aim), ('ShotGunPos', 1, aim),
                                 ('CrossBowAnimation', 1, aim)):
        animation(name, seconds, poses)

    mgcb()


BUILD = {'.png': ('TextureImporter', 'TextureProcessor', ['ColorKeyEnabled=False', 'PremultiplyAlpha=True']),
         '.dds': ('TextureImporter', 'TextureProcessor', ['ColorKeyEnabled=False']),
         '.spritefont': ('FontDescriptionImporter', 'FontDescriptionProcessor', []),
         '.wav': ('WavImporter', 'SoundEffectProcessor', ['Quality=Best']),
         '.obj': ('FbxImporter', 'ModelProcessor', []),
         '.xml': ('XmlImporter', 'PassThroughProcessor', [])}


def mgcb():
    """Content.mgcb: the .xnb files go beside their sources; the XML types come from the projects' built dlls."""
    lines = ['/outputDir:.', '/intermediateDir:../obj/Content', '/platform:DesktopGL', '/profile:HiDef',
             '/compress:False'] + ['/reference:../../%s/bin/Debug/net10.0/%s.dll' % r for r in (
             ('Powerups', 'Powerups'), ('stubs/CustomAvatarAnimation', 'XnaServices'),
             ('stubs/CustomAvatarAnimation', 'CustomAvatarAnimation'))]
    sources = sorted(os.path.relpath(os.path.join(folder, f), ROOT) for folder, _, files in os.walk(ROOT) for f in files)
    for ext, (importer, processor, params) in BUILD.items():
        lines += ['', '/importer:' + importer, '/processor:' + processor] + ['/processorParam:' + p for p in params]
        lines += ['/build:' + rel for rel in sources if rel.endswith(ext)]
    out('Content.mgcb', '\n'.join(lines) + '\n')


if __name__ == '__main__':
    main()
