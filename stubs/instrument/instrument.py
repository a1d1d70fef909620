#!/usr/bin/env python3
"""Device stand-in (not part of the program): a total station on a serial line.

It opens a pseudo-terminal, links it at PORT (the port named in EFB_Settings.xml,
/EFBMetaData/Polling/@port) and answers every GSI-style request line of the Polling class
("GET/M/WI21/WI22/WI31/WI32" measure, "GET/I/WI21/WI22" angles only) with one line of
GSI-8 words: 21 horizontal angle, 22 zenith angle (unit 4, dddmmss and tenths of a second),
31 slope distance, 32 horizontal distance (unit 1, thousandths of a foot).
Without a measurement on the command line it reads requests and answers nothing, like an
instrument that is switched off.

Usage: python3 instrument.py PORT [HZ V SD]   HZ, V in d.mmss (123.4506), SD in feet (100.123)
Mono needs ptyioctl.so preloaded to open the pseudo-terminal (see ptyioctl.c).
"""
import math
import os
import signal
import sys
import tty


def dms_to_tenths(text):
    """d.mmss text (seconds may carry decimals after the fourth digit) -> tenths of a second."""
    deg, _, frac = text.partition(".")
    frac = frac.ljust(4, "0")
    return int(round((int(deg) * 3600 + int(frac[:2]) * 60 + float(frac[2:4] + "." + (frac[4:] or "0"))) * 10))


def angle_word(index, text):
    tenths = dms_to_tenths(text)
    deg, rest = divmod(tenths, 36000)
    minutes, rest = divmod(rest, 600)
    return "%s.324+%03d%02d%03d " % (index, deg, minutes, rest)


def distance_word(index, feet):
    return "%s..01+%08d " % (index, round(feet * 1000))


def answer(request, measurement):
    words = request.split("/")
    if len(words) < 3 or words[0] != "GET":
        return "@W127"
    hz, v, sd = measurement
    zenith = dms_to_tenths(v) / 36000.0
    values = {"WI21": angle_word("21", hz), "WI22": angle_word("22", v),
              "WI31": distance_word("31", float(sd)),
              "WI32": distance_word("32", float(sd) * abs(math.sin(math.radians(zenith))))}
    return "".join(values.get(word, "") for word in words[2:]).rstrip()


def main():
    if len(sys.argv) not in (2, 5):
        sys.exit(__doc__)
    port = sys.argv[1]
    measurement = sys.argv[2:]
    master, slave = os.openpty()
    tty.setraw(slave)  # the slave stays open here too, so reads never fail between polls
    if os.path.islink(port):
        os.remove(port)
    os.symlink(os.ttyname(slave), port)
    signal.signal(signal.SIGTERM, lambda *args: sys.exit(0))
    try:
        pending = b""
        while True:
            pending += os.read(master, 256)
            while b"\n" in pending:
                line, pending = pending.split(b"\n", 1)
                request = line.decode("ascii", "replace").strip()
                if measurement and request:
                    os.write(master, (answer(request, measurement) + "\r\n").encode("ascii"))
    finally:
        os.remove(port)


if __name__ == "__main__":
    main()
