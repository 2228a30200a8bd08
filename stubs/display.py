#!/usr/bin/env python3
"""Stand-in for the customer line display (a device), for the tests and the example.

A pseudo-terminal in raw mode plays the serial line: this holds its master end and prints the path
of the other end as its first line. It prints one line per command received, its name and its
parameter values in the order received (digit parameters as numbers), and answers as the display
does: a version text to 'V', STX + the text shown + ETB to 'T', ACK to the other commands that
await a reply, NAK where a digit parameter is not '0'..'9'. It keeps the text shown and the saved
layers; everything else is only printed. It ends when the port, once open, stays closed for
0.2 s (a reopen closes it for less).
Open the port with ptyioctl.c's library preloaded (LD_PRELOAD)."""
import os
import select
import time
import tty

VERSION = b"LD-STUB 1.00"
# Framed commands, EOT SOH letter [parameters] ETB: letter -> (name, parameter kinds: d digit, b byte).
FRAMED = {b"V": ("GetFirmwareVersion_A", ""), b"I": ("SetInternationalCodeTable_A", "d"),
          b"S": ("SaveCurrentViewMessageToLayer_A", "d"), b"T": ("GetText_A", ""),
          b"C": ("ClearDisplay_A", "dd"), b"P": ("SetCursorPosition_A", "d"),
          b"D": ("DisplaySavedLayer_A", "dd"), b"t": ("SetCodePage_A", "b")}
# ESC and US sequences: second byte -> (name, count of parameter bytes).
ESC = {b"U": ("DownloadCharacter_A", 6), b"?": ("ClearDownloadCharacter_A", 1),
       b"@": ("Initialize_B", 0), b"R": ("SetInternationalCharacterSet_B", 1),
       b"t": ("CharacterCodeTable_B", 1)}
US = {b"E": ("BlinkDisplay", 1), b"r": ("ReverseCharacter_B", 1), b"C": ("DisplayCursor_B", 1),
      b"@": ("SelfTest_B", 0), b"\n": ("MoveCursorUp_B", 0), b"B": ("MoveCursorToButtonSide_B", 0),
      b"\r": ("MoveCursorToRightSide_B", 0), b"$": ("SetCursorPosition_B", 2)}
SINGLE = {b"\x0c": "ClearScreen_B", b"\x18": "ClearCursorLine_B", b"\n": "MoveCursorDown_B",
          b"\x08": "MoveCursorLeft_B", b"\t": "MoveCursorRight_B", b"\x0b": "MoveCursorHome_B",
          b"\r": "MoveCursorToLeftSide_B"}


def parse(buf):
    """The command at the start of buf as (length, name, parameter kinds, parameter bytes);
    None while it is incomplete; name None for text up to the next command."""
    first, second = buf[:1], buf[1:2]
    if first == b"\x04":
        if len(buf) < 3:
            return None
        name, kinds = FRAMED.get(buf[2:3], ("Unknown", ""))
        length = 3 + len(kinds) + 1
        return (length, name, kinds, buf[3:length - 1]) if len(buf) >= length else None
    if first in (b"\x1b", b"\x1f"):
        if not second:
            return None
        name, count = (ESC if first == b"\x1b" else US).get(second, (None, 0))
        if name is None:  # US followed by any other byte sets the display mode to it
            return (2, "SetDisplayMode_B" if first == b"\x1f" else "Unknown", "b", buf[1:2])
        return (2 + count, name, "b" * count, buf[2:2 + count]) if len(buf) >= 2 + count else None
    if first in SINGLE:
        return 1, SINGLE[first], "", b""
    length = 1
    while length < len(buf) and buf[length:length + 1] not in SINGLE and buf[length] not in (4, 27, 31):
        length += 1
    return length, None, "", buf[:length]


def say(*words):
    print(*words, flush=True)


def shown_text(text):
    """Prints the text received since the last command, if any; returns it emptied."""
    if text:
        say("Text", text.decode("latin-1"))
    return b""


def main():
    master, slave = os.openpty()
    tty.setraw(slave)
    say(os.ttyname(slave))
    os.close(slave)
    buf, text, shown, layers, opened, closed = b"", b"", b"", {}, False, None
    while True:
        if not select.select([master], [], [], 0.05)[0]:
            opened, closed = True, None  # a quiet line, not a hung-up one: the port is open
            text = shown_text(text)  # text is printed once the line has been quiet for a moment
            continue
        try:
            data = os.read(master, 4096)
        except OSError:  # no one has the port open
            closed = closed or time.time()
            if opened and time.time() - closed > 0.2:
                shown_text(text)
                break
            time.sleep(0.05)
            continue
        opened, closed = True, None
        buf += data
        while buf:
            command = parse(buf)
            if command is None:
                break
            length, name, kinds, params = command
            buf = buf[length:]
            if name is None:
                text += params
                shown += params
                continue
            text = shown_text(text)
            values = [p - 0x30 if k == "d" else p for k, p in zip(kinds, params)]
            say(name, *values)
            if name in ("ClearScreen_B", "ClearDisplay_A", "Initialize_B"):
                shown = b""
            elif name == "SaveCurrentViewMessageToLayer_A":
                layers[values[0]] = shown
            elif name == "DisplaySavedLayer_A":
                shown = layers.get(values[0], b"")
            if name == "GetFirmwareVersion_A":
                os.write(master, VERSION)
            elif name == "GetText_A":
                os.write(master, b"\x02" + shown + b"\x17")
            elif any(k == "d" and not 0 <= v <= 9 for k, v in zip(kinds, values)):
                os.write(master, b"\x15")
            elif name.endswith("_A"):  # the other commands that await a reply
                os.write(master, b"\x06")


main()
