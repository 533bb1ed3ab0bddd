#!/bin/sh
# Stand-in for the user's terminal.bat: starts the board stand-in (stubs/board) and the terminal
# Prirafen on its serial line at 9600 baud.
here="$(dirname "$0")"
"$here/board.sh" start || exit 1
LD_PRELOAD="$here/modemshim.so" exec mono "$here/Prirafen.exe" /tmp/calnoren-term 9600
