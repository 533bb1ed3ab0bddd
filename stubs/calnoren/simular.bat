#!/bin/sh
# Stand-in for the user's simular.bat: runs the simulator Dravetec on the project FILE.cnx.
exec mono "$(dirname "$0")/Dravetec.exe" "$1"
