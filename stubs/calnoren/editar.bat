#!/bin/sh
# Stand-in for the user's editar.bat: shows FILE in a window (xmessage) instead of an editor.
exec xmessage -center -file "$1"
