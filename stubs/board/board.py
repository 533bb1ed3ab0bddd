#!/usr/bin/env python3
"""Stand-in for the 8051 board's side of the serial line: writes to DEVICE what the board's
programs send, computed from the arguments.
  text STRING                        the string's bytes
  scp AMPLITUDE PERIOD [SCREEN [PACKET]]
                                     one screen (SCREEN samples, default 256) of a sine of that
                                     amplitude (1..127) and period (samples), in SCP frames of
                                     PACKET samples (default 64)
  tra IB CURVES POINTS               one TRA frame: CURVES (1..8) collector curves of POINTS
                                     (2..100) points, base current step IB
Each frame: its three letters, two header bytes (SCP: screen and packet sample counts, 0 meaning
256; TRA: IB, CURVES, POINTS), the data, and a checksum byte, the low 8 bits of the sum of every
byte after the letters."""
import math, sys

def frame(tag, body):
    return tag + bytes(body) + bytes([sum(body) & 0xFF])

def main(dev, kind, *a):
    if kind == "text":
        data = a[0].encode("latin-1")
    elif kind == "scp":
        amp, period = int(a[0]), float(a[1])
        screen = int(a[2]) if len(a) > 2 else 256
        packet = int(a[3]) if len(a) > 3 else 64
        wave = [int(round(amp * math.sin(2 * math.pi * i / period))) & 0xFF for i in range(screen)]
        data = b""
        for start in range(0, screen, packet):
            chunk = wave[start:start + packet]
            data += frame(b"SCP", [screen & 0xFF, len(chunk) & 0xFF] + chunk)
    elif kind == "tra":
        ib, curves, points = int(a[0]), int(a[1]), int(a[2])
        body = [ib, curves, points]
        for k in range(curves):
            for p in range(points):
                vce = p * 255 // (points - 1)
                ic = min(255, int(round((k + 1) * 250 / curves * (1 - math.exp(-vce / 20.0)))))
                body += [vce, ic]
        data = frame(b"TRA", body)
    else:
        sys.exit("unknown kind: " + kind)
    with open(dev, "wb", buffering=0) as f:
        f.write(data)

if __name__ == "__main__":
    main(*sys.argv[1:])
