#!/usr/bin/env python3
"""Writes the silent placeholder XACT files SoundManager opens, beside this script:
AvaGlide2.xgs (categories and variables), Wave Bank.xwb (one short silent wave) and
Sound Bank.xsb (every cue the game plays, each on that wave, in its category; music, wind,
ambience and thermal cues loop). Content.mgcb copies them; the build does not run this.
Rerun after a change:  python3 AvaGlide/Content/Sound/make_sound.py
"""
import os, struct

HERE = os.path.dirname(os.path.abspath(__file__))
BANK = 'Wave Bank'
CATEGORIES = ['Global', 'Default', 'Music', 'NonPositional']
# (category, looping): cues
CUES = {
    ('Music', 1): 'Music_Menu1 Music_Gameplay1 FreeFlightMusic',
    ('Default', 1): 'Wind_Left Wind_Right Thermal',
    ('Default', 0): 'GliderCollide Crash WaterCrash GaspFemale GaspMale Eagle Seagull CrateRelease CrateCollide CrateSplash',
    ('NonPositional', 1): 'WaterAmbience DesertAmbience BirdAmbience RockySnowyAmbience HighDesertAmbience HighBirdAmbience HighRockySnowyAmbience',
    ('NonPositional', 0): 'MenuSelect MenuCancel MenuModify MenuIncrement MenuDecrement Three Two One Fly CountOut1 CountOut2 CountOut3 CountOut4 CountOut5 '
                          'TimeOut Bronze Silver Gold Platinum RingBling RingMiss StarCollected PerfectDelivery GoodDelivery DecentDelivery ADelivery',
}
# Cue-instance variables (XACT's own, which Apply3D reads, then the game's) and XACT's global one.
CUE_VARIABLES = 'Distance DopplerPitchScalar OrientationAngle NumCueInstances AttackTime ReleaseTime Speed AmbientDistance DistanceToThermalCentre ImpactSpeed StarProgress'
GLOBAL_VARIABLES = 'SpeedOfSound'
RATE, SAMPLES = 22050, 2205  # 0.1 s of 16-bit mono silence


def P(fmt, *v): return struct.pack('<' + fmt, *v)
def names(items): return b''.join(n.encode() + b'\0' for n in items)
def padded(name): return name.encode().ljust(64, b'\0')


def write(name, data):
    with open(os.path.join(HERE, name), 'wb') as f:
        f.write(data)


# Global settings: header (77 bytes), categories, variables, then their names.
variables = [(5, n) for n in CUE_VARIABLES.split()] + [(1, n) for n in GLOBAL_VARIABLES.split()]
categories = b''.join(P('BHHBHBB', 255, 0, 0, 0, 0xFFFF, 180, 2 | (c == 'Music')) for c in CATEGORIES)
var_records = b''.join(P('Bfff', flags, 0, -1e9, 1e9) for flags, n in variables)
cat_at = 77
var_at = cat_at + len(categories)
cat_names_at = var_at + len(var_records)
var_names_at = cat_names_at + len(names(CATEGORIES))
write('AvaGlide2.xgs', b'XGSF' + P('HHHQB', 46, 42, 0, 0, 1) + P('7H', len(CATEGORIES), len(variables), 0, 0, 0, 0, 0)
      + P('6I', cat_at, var_at, 0, 0, 0, 0) + P('5I', cat_names_at, var_names_at, 0, 0, 0)
      + categories + var_records + names(CATEGORIES) + names(n for f, n in variables))

# Wave bank: header, bank data at 52, one 24-byte entry at 148, wave data at 172.
fmt = 0 | 1 << 2 | RATE << 5 | 2 << 23 | 1 << 31  # PCM, mono, 22050 Hz, block align 2, 16-bit
write('Wave Bank.xwb', b'WBND' + P('ii', 46, 44) + P('10i', 52, 96, 148, 24, 0, 0, 0, 0, 172, 2 * SAMPLES)
      + P('ii', 0, 1) + padded(BANK) + P('iiiiQ', 24, 0, 4, 0, 0)
      + P('IIiiii', SAMPLES << 4, fmt, 0, 2 * SAMPLES, 0, 0) + bytes(2 * SAMPLES))

# Sound bank: header (74 bytes) and its name, wave bank name, cue names, simple cues, then the
# sounds: a one-shot is a simple sound on wave 0; a loop is a complex sound with one clip whose
# PlayWave event loops wave 0 for ever (all loops share the one event list).
cues = [(name, CATEGORIES.index(c), loop) for (c, loop), text in CUES.items() for name in text.split()]
cue_names = names(n for n, c, l in cues)
bank_at = 74 + 64
names_at = bank_at + 64
cues_at = names_at + len(cue_names)
events_at = cues_at + 5 * len(cues)
sounds_at = events_at + 17
events = P('B', 1) + P('IHBBHBBHH', 1, 0, 0, 0, 0, 0, 255, 0, 0)
sounds, sound_at = b'', {}
for (c, loop) in CUES:
    sound_at[c, loop] = sounds_at + len(sounds)
    cat = CATEGORIES.index(c)
    sounds += (P('BHBhBHB', 1, cat, 180, 0, 0, 0, 1) + P('BIHH', 180, events_at, 0, 0) if loop
               else P('BHBhBHHB', 0, cat, 180, 0, 0, 0, 0, 0))
write('Sound Bank.xsb', b'SDBK' + P('HHHQB', 46, 43, 0, 0, 1) + P('HHHHBHHH', len(cues), 0, 0, len(cues), 1, len(CUES), len(cue_names), 0)
      + P('IIIIIIIIII', cues_at, 0, names_at, 0, 0, 0, bank_at, 0, 0, sounds_at) + padded('Sound Bank') + padded(BANK)
      + cue_names + b''.join(P('BI', 0, sound_at[CATEGORIES[c], l]) for n, c, l in cues) + events + sounds)
