"""Stand-in for the environment sensor box on a serial port.

python3 stubs/sensorbox.py NAME HUMIDITY TEMPERATURE PRESSURE opens a raw pseudo-terminal, links its
slave side as NAME and writes the three readings once a second as the box frames them, until stopped."""
import os, signal, sys, time, tty


def packet(display, value):
    """0x02, the 14 characters that DataParser reads, 0x0D."""
    digits = value.lstrip("-")
    places = len(digits.partition(".")[2])
    sign = int(value.startswith("-"))
    return f"\x024{display}00{sign}{places}{digits.replace('.', ''):0>8}\r".encode()


name, values = sys.argv[1], sys.argv[2:5]
master, slave = os.openpty()
tty.setraw(slave)
os.symlink(os.ttyname(slave), name)
signal.signal(signal.SIGTERM, lambda *_: sys.exit())
try:
    while True:
        for display, value in enumerate(values, 1):
            os.write(master, packet(display, value))
        time.sleep(1)
finally:
    os.remove(name)
