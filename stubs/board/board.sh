#!/bin/sh
# Stand-in for the 8051 board on a serial line (a device): a socat pseudo-terminal pair, whose
# terminal end is /tmp/calnoren-term and board end /tmp/calnoren-board, and the modem-line shim
# that Mono's SerialPort needs on it (modemshim.so, built with gcc next to this script).
#   board.sh start            starts the pair (once) and builds the shim if it is missing
#   board.sh stop             ends the pair
#   board.sh send ARGS...     sends text, SCP or TRA frames (see board.py)
here="$(cd "$(dirname "$0")" && pwd)"
case "$1" in
start)
    [ -f "$here/modemshim.so" ] || gcc -shared -fPIC -o "$here/modemshim.so" "$here/modemshim.c" -ldl || exit 1
    [ -f /tmp/calnoren-board.pid ] && kill -0 "$(cat /tmp/calnoren-board.pid)" 2>/dev/null && exit 0
    rm -f /tmp/calnoren-term /tmp/calnoren-board
    socat pty,raw,echo=0,link=/tmp/calnoren-term pty,raw,echo=0,link=/tmp/calnoren-board </dev/null >/dev/null 2>&1 &
    echo $! > /tmp/calnoren-board.pid
    i=0; while [ ! -e /tmp/calnoren-board ] && [ $i -lt 50 ]; do sleep 0.1; i=$((i+1)); done ;;
stop)
    [ -f /tmp/calnoren-board.pid ] && kill "$(cat /tmp/calnoren-board.pid)" 2>/dev/null
    rm -f /tmp/calnoren-board.pid ;;
send)
    shift; exec python3 "$here/board.py" /tmp/calnoren-board "$@" ;;
*)
    echo "usage: board.sh start|stop|send ARGS"; exit 2 ;;
esac
