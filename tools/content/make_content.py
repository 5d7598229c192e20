#!/usr/bin/env python3
"""Makes the game's placeholder content in src/Content (run from anywhere; needs only Python 3).

The author's art, models and audio are not part of the project, so every asset the code loads
is a blank stand-in of the plainest form that the drawing and audio code expect:
- textures: single-colour PNG files, each large enough for every rectangle the code cuts from it;
- models: .xnb files in the layout MonoGame's ModelReader reads (one mesh, one part, a BasicEffect):
  a standing quad for sprites, effects and walls, a box for structures, and for each map floor a
  flat quad with its HeightMapInfo (StarCrossII.HeightMapInfoReader) in the model's Tag;
- audio: the XACT files that the Sound class opens (Music_Archive.xgs, Sound.xsb, BGM.xwb, SFX.xwb),
  with one short silent wave behind every cue that the code and the data play.
The names come from the code's constant paths below and from the Database and map files, so new
rows and maps get their placeholders by running this again. The fonts are made by make_fonts.sh.
"""
import os
import struct
import zlib

ROOT = os.path.normpath(os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', '..', 'src'))
CONTENT = os.path.join(ROOT, 'Content')
DATABASE = os.path.join(ROOT, 'Database')
MAPS = os.path.join(ROOT, 'Data', 'Maps')
SCENES = os.path.join(ROOT, 'Data', 'Scenes')


def rows(name):
    path = os.path.join(DATABASE, name + '.txt')
    if not os.path.exists(path):
        return []
    with open(path) as f:
        lines = f.read().splitlines()
    return [line.split('\t') for line in lines[1:] if line.strip()]


# ---------------------------------------------------------------- textures

def png(path, width, height, rgba):
    raw = b''.join(b'\0' + bytes(rgba) * width for _ in range(height))

    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data) & 0xffffffff)

    data = (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', width, height, 8, 6, 0, 0, 0)) +
            chunk(b'IDAT', zlib.compress(raw, 9)) + chunk(b'IEND', b''))
    write(os.path.join(CONTENT, path + '.png'), data)


def write(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


SCREEN = (800, 600)
textures = {}


def texture(path, size=(64, 64), colour=(90, 90, 110, 255)):
    if path:
        textures.setdefault(path, (size, colour))


def make_textures():
    for name in ['Title', 'Menu', 'Sun', 'Galaxy']:
        texture('System/Screens/' + name, SCREEN, (20, 24, 48, 255))
    texture('System/Screens/MessageWindow', (512, 128), (40, 40, 90, 255))
    for name in ['Royce', 'Kayla', 'Britz', 'Beckans', 'Rix', 'Higan', 'Vance', 'Raya', 'Filga']:
        texture('System/Faces/' + name, (64, 64), (150, 150, 170, 255))
    for name in ['A', 'B', 'X', 'Y', 'Start', 'Back', 'LeftShoulder', 'RightShoulder', 'LeftTrigger',
                 'RightTrigger', 'LeftThumbstick', 'RightThumbstick', 'DPad']:
        texture('System/Buttons/' + name, (32, 32), (200, 200, 200, 255))
    for name in ['Explore', 'Battle', 'Special', 'Menu']:
        texture('System/LoadingScreens/' + name, SCREEN, (10, 30, 40, 255))
    texture('System/Cursors/Arrow', (32, 32), (255, 255, 255, 255))
    texture('System/Pane', (8, 8), (255, 255, 255, 255))
    texture('System/Whirl', (100, 75), (128, 128, 128, 255))
    texture('Objects/Compass', (128, 128), (180, 180, 140, 255))
    texture('Objects/Blip', (8, 8), (255, 60, 60, 255))
    texture('MiniGame/Space', SCREEN, (5, 5, 20, 255))

    # Sprite sheets, cut into frames by Main.LoadPlayers, LoadNpc, LoadEnemy, LoadTechs and the like
    for r in rows('Player'):
        texture(r[14], (1024, 1024), (60, 90, 200, 255))
        texture(r[16], (64, 64), (150, 150, 170, 255))
    for r in rows('Npc'):
        texture(r[9], (256, 256), (200, 120, 60, 255))
    for r in rows('Enemy'):
        texture(r[23], (256, 640), (170, 40, 40, 255))
    for r in rows('Tech') + rows('Magick'):
        texture(r[9] if len(r) > 30 else r[5], (256, 64), (250, 220, 90, 255))
    for r in rows('EnemySkill'):
        texture(r[5], (256, 64), (250, 120, 200, 255))
    for r in rows('StatusEffect'):
        texture(r[3], (32, 32), (120, 220, 120, 255))
    for r in rows('Item'):
        texture('System/Icons/' + r[12], (32, 32), (230, 230, 120, 255))
    for r in rows('Achievement'):
        texture('System/Icons/' + r[4], (32, 32), (240, 200, 60, 255))
        texture('System/Icons/' + r[5], (32, 32), (60, 60, 60, 255))

    for m in maps():
        texture('Maps/Skies/' + m['sky'], SCREEN, (30, 40, 80, 255))
        texture('Maps/Textures/' + m['floor_tex'], (64, 64), (110, 110, 120, 255))
        texture('Fogs/' + m['fog'], (64, 64), (0, 0, 0, 255))
        for model, tex, _ in m['structures']:
            texture('Textures/' + tex, (64, 64), (140, 130, 120, 255))

    for path, (size, colour) in sorted(textures.items()):
        png(path, size[0], size[1], colour)


# ---------------------------------------------------------------- models

def string7(s):
    data = s.encode('utf-8')
    return seven(len(data)) + data


def seven(n):
    out = b''
    while True:
        b = n & 0x7f
        n >>= 7
        if n:
            out += bytes([b | 0x80])
        else:
            return out + bytes([b])


READERS = ['Microsoft.Xna.Framework.Content.ModelReader',
           'Microsoft.Xna.Framework.Content.StringReader',
           'Microsoft.Xna.Framework.Content.VertexDeclarationReader',
           'Microsoft.Xna.Framework.Content.VertexBufferReader',
           'Microsoft.Xna.Framework.Content.IndexBufferReader',
           'Microsoft.Xna.Framework.Content.BasicEffectReader',
           'StarCrossII.HeightMapInfoReader, StarCrossII']
MODEL, STRING, DECLARATION, VERTICES, INDICES, EFFECT, HEIGHTS = range(1, 8)


def model_xnb(vertices, indices, heights=None):
    """vertices: (x, y, z, nx, ny, nz, u, v); indices: triangles; heights: (spacing, [[h]]) or None."""
    f = lambda *v: struct.pack('<%df' % len(v), *v)
    i32 = lambda *v: struct.pack('<%di' % len(v), *v)
    xs = [v[0] for v in vertices]
    ys = [v[1] for v in vertices]
    zs = [v[2] for v in vertices]
    centre = ((min(xs) + max(xs)) / 2, (min(ys) + max(ys)) / 2, (min(zs) + max(zs)) / 2)
    radius = max(((v[0] - centre[0]) ** 2 + (v[1] - centre[1]) ** 2 + (v[2] - centre[2]) ** 2) ** 0.5 for v in vertices)

    body = seven(len(READERS)) + b''.join(string7(r) + i32(0) for r in READERS) + seven(3)
    body += seven(MODEL)
    body += struct.pack('<I', 1) + seven(STRING) + string7('Root') + f(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)
    body += bytes([0]) + struct.pack('<I', 0)                     # the root bone: no parent, no children
    body += i32(1) + seven(STRING) + string7('Mesh') + bytes([1])  # one mesh on bone 0
    body += f(*centre, radius) + seven(0) + i32(1)
    body += i32(0, len(vertices), 0, len(indices) // 3) + seven(0) + seven(1) + seven(2) + seven(3)
    body += bytes([1])                                             # root bone
    if heights is None:
        body += seven(0)
    else:
        spacing, grid = heights
        body += seven(HEIGHTS) + f(spacing) + i32(len(grid[0]), len(grid))
        body += b''.join(f(*row) for row in grid)
    # shared resources: vertex buffer, index buffer, effect
    body += seven(VERTICES) + i32(32, 3, 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0) + struct.pack('<I', len(vertices))
    body += b''.join(f(*v) for v in vertices)
    body += seven(INDICES) + bytes([1]) + i32(len(indices) * 2) + struct.pack('<%dH' % len(indices), *indices)
    body += seven(EFFECT) + string7('') + f(1, 1, 1, 0, 0, 0, 0, 0, 0, 16, 1) + bytes([0])
    return b'XNBd' + bytes([5, 0]) + struct.pack('<I', len(body) + 10) + body


def standing_quad(width, height):
    w = width / 2
    return ([(-w, height, 0, 0, 0, 1, 0, 0), (w, height, 0, 0, 0, 1, 1, 0),
             (w, 0, 0, 0, 0, 1, 1, 1), (-w, 0, 0, 0, 0, 1, 0, 1)], [0, 1, 2, 0, 2, 3])


def box(width, height, depth):
    w, d = width / 2, depth / 2
    vertices, indices = [], []
    faces = [((0, 0, 1), [(-w, height, d), (w, height, d), (w, 0, d), (-w, 0, d)]),
             ((0, 0, -1), [(w, height, -d), (-w, height, -d), (-w, 0, -d), (w, 0, -d)]),
             ((1, 0, 0), [(w, height, d), (w, height, -d), (w, 0, -d), (w, 0, d)]),
             ((-1, 0, 0), [(-w, height, -d), (-w, height, d), (-w, 0, d), (-w, 0, -d)]),
             ((0, 1, 0), [(-w, height, -d), (w, height, -d), (w, height, d), (-w, height, d)])]
    for normal, corners in faces:
        base = len(vertices)
        for (x, y, z), (u, v) in zip(corners, [(0, 0), (1, 0), (1, 1), (0, 1)]):
            vertices.append((x, y, z) + normal + (u, v))
        indices += [base, base + 1, base + 2, base, base + 2, base + 3]
    return vertices, indices


def floor(size_x, size_z):
    """A flat floor centred on the origin (Map draws it at its centre), tiled every 64 units,
    with its heights on a 32-unit grid from the map's corner."""
    x, z = size_x / 2, size_z / 2
    vertices = [(-x, 0, -z, 0, 1, 0, 0, 0), (x, 0, -z, 0, 1, 0, size_x / 64, 0),
                (x, 0, z, 0, 1, 0, size_x / 64, size_z / 64), (-x, 0, z, 0, 1, 0, 0, size_z / 64)]
    grid = [[0.0] * (int(size_x // 32) + 1) for _ in range(int(size_z // 32) + 1)]
    return vertices, [0, 1, 2, 0, 2, 3], (32.0, grid)


def maps():
    found = []
    if not os.path.isdir(MAPS):
        return found
    for name in sorted(os.listdir(MAPS)):
        if not name.endswith('.tea'):
            continue
        with open(os.path.join(MAPS, name)) as f:
            lines = f.read().splitlines()
        cells_x, cells_z = int(lines[1]), int(lines[2])
        # title, size, floor, sky, floor texture, fog; three grids each after a separator line;
        # the outer walls, the walls, then the #Structure and #Npc entries
        outer = lines[10 + 3 * cells_z].split('#')
        walls = lines[11 + 3 * cells_z].split('#')
        rest = lines[12 + 3 * cells_z:]
        structures = [(outer[0], outer[1], 'outer'), (walls[0], walls[1], 'wall')]
        for i, line in enumerate(rest):
            if line == '#Structure':
                info = rest[i + 1].split('#')
                structures.append((info[0], info[1], (int(info[2]), int(info[3]), int(info[4]))))
        found.append({'name': name[:-4], 'size': (cells_x * 32, cells_z * 32), 'floor': lines[3], 'sky': lines[4],
                      'floor_tex': lines[5], 'fog': lines[6], 'structures': structures})
    return found


def make_models():
    models = {'Models/SquareSprite': standing_quad(32, 32), 'Models/WideSpriteLarge': standing_quad(64, 32),
              'Models/Effect': standing_quad(32, 32)}
    for r in rows('Player') + rows('Npc'):
        path = r[17] if len(r) > 20 else (r[11] or 'Models/SquareSprite')
        models.setdefault(path, standing_quad(32, 32))
    for r in rows('Enemy'):
        models.setdefault(r[24], standing_quad(48, 48))
    for r in rows('Tech'):
        models.setdefault(r[1], standing_quad(32, 32))
    for r in rows('Magick') + rows('EnemySkill'):
        models.setdefault(r[3], standing_quad(32, 32))
    for m in maps():
        models['Maps/Floors/' + m['floor']] = floor(*m['size'])
        for model, tex, kind in m['structures']:
            if kind == 'outer':
                models.setdefault('Models/' + model, standing_quad(160, 96))
            elif kind == 'wall':
                models.setdefault('Models/' + model, box(32, 64, 6))
            else:
                models.setdefault('Models/' + model, box(kind[0] * 2, kind[1] * 2, kind[2] * 2))
    for path, shape in sorted(models.items()):
        write(os.path.join(CONTENT, path + '.xnb'), model_xnb(*shape))


# ---------------------------------------------------------------- audio (XACT)

MUSIC = ['Opening', 'In Orbit', 'Throbbing Heart', 'Thunder Clap', 'Ancient Wonder', 'Brick And Stone',
         'Gray Town', 'Lurking Shadows', 'Quiet Night', 'Roaring Footsteps', 'Sounding Strong']
EFFECTS = ['decision', 'cursor', 'cancel', 'click', 'Achievement', 'attack']


def cue_names():
    music, effects = list(MUSIC), list(EFFECTS)
    for r in rows('Location'):
        music.append(r[8])
    for r in rows('Player'):
        effects += [r[23]] + r[24].split('#') + r[25].split('#') + r[26].split('#')
    for r in rows('Item'):
        effects.append(r[11])
    for r in rows('Enemy'):
        effects.append(r[27])
    for r in rows('Tech'):
        effects.append(r[31])
    for r in rows('Magick'):
        effects.append(r[17])
    for r in rows('EnemySkill'):
        effects.append(r[18])
    unique = lambda names: sorted(set(n for n in names if n))
    music = unique(music)
    return music, [e for e in unique(effects) if e not in music]


def xgs():
    header_size = 4 + 2 * 3 + 4 * 2 + 1 + 2 * 7 + 4 * 11
    names = b'Default\0'
    category = bytes([0xff]) + struct.pack('<HHBH', 0, 0, 0, 0) + bytes([0xb4, 0x02])
    cats = header_size
    cat_names = cats + len(category)
    end = cat_names + len(names)
    data = b'XGSF' + struct.pack('<HHHIIB', 46, 42, 0, 0, 0, 3)
    data += struct.pack('<HHHHHHH', 1, 0, 0x16, 0x16, 0, 0, 0)
    data += struct.pack('<11I', cats, end, 0, 0, 0, 0, cat_names, end, end, end, end)
    assert len(data) == header_size
    return data + category + names


def xsb(music, effects):
    cues = [(name, 0) for name in music] + [(name, 1) for name in effects]
    header_size = 4 + 2 * 3 + 4 * 2 + 1 + 2 * 4 + 1 + 2 * 3 + 4 * 10 + 64
    banks = header_size
    names = b''.join(name.encode('utf-8') + b'\0' for name, _ in cues)
    cue_names = banks + 2 * 64
    complex_cues = cue_names + len(names)
    variations = complex_cues + 15 * len(cues)
    data = b'SDBK' + struct.pack('<HHHIIB', 46, 43, 0, 0, 0, 3)
    data += struct.pack('<HHHHBHHH', 0, len(cues), 0, len(cues), 2, 0, len(names), 0)
    data += struct.pack('<10I', 0, complex_cues, cue_names, 0, variations, 0, banks, 0, 0, 0)
    data += b'Sound'.ljust(64, b'\0')
    assert len(data) == header_size
    data += b'BGM'.ljust(64, b'\0') + b'SFX'.ljust(64, b'\0') + names
    for i in range(len(cues)):
        data += bytes([0]) + struct.pack('<II', variations + 11 * i, 0) + bytes([0xff]) + struct.pack('<HHB', 0, 0, 0)
    for _, bank in cues:
        data += struct.pack('<HHBHB', 1, 4 << 3, 0, 0, 0) + struct.pack('<HB', 0, bank)
    return data


def xwb(name):
    rate, samples = 22050, 2205
    wave = b'\0\0' * samples                        # a tenth of a second of silence, 16-bit mono PCM
    fmt = 0 | (1 << 2) | (rate << 5) | (2 << 23) | (1 << 31)
    header_size = 4 + 4 * 2 + 5 * 8
    bank_data = struct.pack('<ii', 0, 1) + name.encode().ljust(64, b'\0') + struct.pack('<iii', 24, 0, 4)
    entries = struct.pack('<iiiiii', 0, fmt - (1 << 32), 0, len(wave), 0, 0)
    play = header_size + len(bank_data) + len(entries)
    data = b'WBND' + struct.pack('<ii', 46, 44)
    data += struct.pack('<10i', header_size, len(bank_data), header_size + len(bank_data), len(entries), 0, 0, 0, 0,
                        play, len(wave))
    return data + bank_data + entries + wave


def make_audio():
    music, effects = cue_names()
    write(os.path.join(CONTENT, 'Audio', 'Music_Archive.xgs'), xgs())
    write(os.path.join(CONTENT, 'Audio', 'Sound.xsb'), xsb(music, effects))
    write(os.path.join(CONTENT, 'Audio', 'BGM.xwb'), xwb('BGM'))
    write(os.path.join(CONTENT, 'Audio', 'SFX.xwb'), xwb('SFX'))


if __name__ == '__main__':
    make_textures()
    make_models()
    make_audio()
    print('content written to', CONTENT)
