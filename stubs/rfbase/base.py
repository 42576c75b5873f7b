"""Stand-in for the radio base controller, not the real thing.

Plays the base on stdin/stdout (socat joins them to the COM<port> pseudo-terminal). Run mode: 0xFE
gives the identity block; a 32-byte poll packet gives a 32-byte block with a 3-byte reply per slot.
Boot mode (entered by 0x7F): the STM32 serial-bootloader commands over a 64 KiB flash array.
Beside the link: COM<port>.state (what requests set, chip UID), COM<port>.shots (lines
"target.channel team player" to fire), COM<port>.flash (the flash, kept across runs).
Arguments (env RFBASE_ARGS): port, targets "t.c,t.c", flags "rdp" (start read-protected),
"rdplock" (an unprotect does not lift it) and "exterase" (offer Extended Erase instead of Erase).
"""
import os
import select
import sys

ACK, NACK = 0x79, 0x1F
FLASH_BASE, FLASH_SIZE, UID_ADDR = 0x08000000, 0x10000, 0x1FFFF7E8
NAME, VERSIONS, DATE = "RFBASE STAND-IN", "1A", "0719"
BATTERY = 90

args = os.environ.get("RFBASE_ARGS", "").split()
port = args[0]
flags = args[1:]
held = {}  # (channel, number) -> dict of what requests set and the shot to report
for word in flags:
    if word[0].isdigit():
        for t in word.split(","):
            number, channel = t.split(".")
            held[(int(channel), int(number))] = {"shot": 0, "team": 0, "player": 0}
rdp = "rdp" in flags
erase_cmd = 0x44 if "exterase" in flags else 0x43
uid = bytes((int(port) * 16 + i) & 0xFF for i in range(12))
flash_file, state_file, shots_file = "COM%s.flash" % port, "COM%s.state" % port, "COM%s.shots" % port
flash = bytearray(open(flash_file, "rb").read()) if os.path.exists(flash_file) else bytearray(b"\xff" * FLASH_SIZE)
shots_read = 0
last_state = None


class Stall(Exception):
    pass


def get(n, timeout=0.5):
    data = b""
    while len(data) < n:
        if not select.select([0], [], [], timeout)[0]:
            raise Stall()
        chunk = os.read(0, n - len(data))
        if not chunk:
            sys.exit(0)
        data += chunk
    return data


def put(data):
    os.write(1, bytes(data))


def save(name, data):
    with open(name + ".tmp", "wb") as f:
        f.write(data)
    os.replace(name + ".tmp", name)


def with_sum(block):
    """Appends the 7-bit byte that makes the whole block sum to 0 mod 128."""
    return bytes(block) + bytes([-sum(block) & 0x7F])


def identity():
    text = VERSIONS + NAME.ljust(24)[:24] + DATE
    return with_sum(bytes([0xBE]) + text.encode("ascii"))


def fire_new_shots():
    global shots_read
    if not os.path.exists(shots_file):
        return
    with open(shots_file, "rb") as f:
        f.seek(shots_read)
        text = f.read()
    lines = text[:text.rfind(b"\n") + 1]
    shots_read += len(lines)
    for line in lines.decode().split("\n"):
        if line.strip():
            target, team, player = line.split()
            number, channel = target.split(".")
            t = held.get((int(channel), int(number)))
            if t:
                t.update(shot=t["shot"] % 3 + 1, team=int(team) & 3, player=int(player) & 0x7F)


def poll(packet):
    if sum(packet) & 0x7F:
        return put([0xC1])  # one-byte reply: bad checksum
    channel, group = (packet[0] >> 3 & 7) + 1, packet[0] & 7
    fire_new_shots()
    reply = [packet[0]]
    for slot in range(10):
        t = held.get((channel, group * 10 + slot + 1))
        if t is None:
            reply += [0, 0, 0]
            continue
        b1, b2, b3 = packet[1 + slot * 3:4 + slot * 3]
        t.update(mode=b1 & 7, outputs=b1 >> 3 & 3, colour=b2 & 0x3F, sound=b2 >> 6 & 1, segment=b3)
        reply += [0x40 | t["shot"] << 2 | t["team"], t["player"], BATTERY]
    write_state()
    put(with_sum(reply))


def write_state():
    global last_state
    lines = ["uid " + uid.hex().upper()]
    for (channel, number), t in sorted(held.items()):
        fields = " ".join("%s=%s" % (k, t[k]) for k in ("mode", "outputs", "colour", "sound", "segment") if k in t)
        lines.append(("%d.%d %s" % (number, channel, fields)).rstrip())
    text = "\n".join(lines) + "\n"
    if text != last_state:
        save(state_file, text.encode())
        last_state = text


def get_address():
    """Reads an address and its XOR checksum; the memory it falls in and the offset there."""
    a = get(5)
    addr = int.from_bytes(a[:4], "big")
    if a[0] ^ a[1] ^ a[2] ^ a[3] ^ a[4]:
        return None, 0
    if UID_ADDR <= addr < UID_ADDR + 12:
        return uid, addr - UID_ADDR
    if FLASH_BASE <= addr < FLASH_BASE + FLASH_SIZE:
        return flash, addr - FLASH_BASE
    return None, 0


def boot_command(op):
    global rdp, flash
    if op == 0x00:  # Get
        cmds = [0x00, 0x01, 0x02, 0x11, 0x21, 0x31, erase_cmd, 0x63, 0x73, 0x82, 0x92]
        return put([ACK, len(cmds), 0x22] + cmds + [ACK])
    if op == 0x02:  # Get ID
        return put([ACK, 1, 0x04, 0x10, ACK])
    if op in (0x11, 0x31, 0x43, 0x44) and rdp:
        return put([NACK])
    if op == 0x11:  # Read Memory
        put([ACK])
        mem, off = get_address()
        if mem is None:
            return put([NACK])
        put([ACK])
        n = get(2)
        if n[0] ^ n[1] != 0xFF or off + n[0] + 1 > len(mem):
            return put([NACK])
        return put([ACK] + list(mem[off:off + n[0] + 1]))
    if op == 0x31:  # Write Memory
        put([ACK])
        mem, off = get_address()
        if mem is not flash:
            return put([NACK])
        put([ACK])
        n = get(1)[0]
        body = get(n + 2)
        x = n
        for b in body:
            x ^= b
        if x or off + n + 1 > FLASH_SIZE:
            return put([NACK])
        for i, b in enumerate(body[:-1]):
            flash[off + i] &= b
        save(flash_file, flash)
        return put([ACK])
    if op == erase_cmd == 0x43:  # Erase, global only
        put([ACK])
        if get(2) != b"\xff\x00":
            return put([NACK])
    elif op == erase_cmd == 0x44:  # Extended Erase, mass erase only
        put([ACK])
        if get(3) != b"\xff\xff\x00":
            return put([NACK])
    elif op == 0x92:  # Readout Unprotect: erases, then the chip resets
        put([ACK])
        rdp = "rdplock" in flags
    else:
        return put([NACK])
    flash = bytearray(b"\xff" * FLASH_SIZE)
    save(flash_file, flash)
    put([ACK])


def main():
    boot = False
    write_state()
    while True:
        try:
            first = get(1, None)[0]
            if first == 0x7F:
                boot = True
                put([ACK])
            elif first == 0xFE:
                boot = False
                put(identity())
            elif boot:
                second = get(1)[0]
                if second == first ^ 0xFF:
                    boot_command(first)
                elif first & 0x80:
                    boot = False
                    poll(bytes([first, second]) + get(30))
            elif first & 0x80:
                poll(bytes([first]) + get(31))
        except Stall:
            pass


main()
