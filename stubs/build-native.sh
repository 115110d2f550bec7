#!/usr/bin/env bash
# Builds the native stand-ins (README, "Stand-ins") with gcc; the build copies them beside the assemblies.
set -euo pipefail
cd "$(dirname "$0")"

# BCD32.dll, the 2D encoder, over libzint.
gcc -shared -fPIC -O2 -o Bcd32/libBcd32.so Bcd32/bcd32.c -lzint
# The pty shim for the serial line.
gcc -shared -fPIC -o serial/libptyshim.so serial/ptyshim.c -ldl
# winspool.drv, the print spooler (DRV:), spooling into folders.
gcc -shared -fPIC -O2 -o WinSpool/libWinSpool.so WinSpool/winspool.c -lpthread
# setupapi and kernel32 of USB printing (USB:), over a tty to the printer stand-in.
gcc -shared -fPIC -O2 -o UsbPrint/libUsbPrint.so UsbPrint/usbprint.c
