#!/bin/sh
# Stand-in for the user's depurar.bat: the debugger needs a board on a serial line, and none is
# attached here, so it says so.
exec xmessage -center "Debugger: no board is attached ($1)"
