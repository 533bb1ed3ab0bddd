#!/bin/sh
# Stand-in for the user's compilar.bat: compiles FILE.c with Debian's sdcc into FILE.hex, and
# writes FILE.lst ending in an "Errors: none" or "Errors: N" line, which Calnoren51 reads.
src="$1"; base="${src%.*}"
cd "$(dirname "$src")" || exit 1
msg=$(sdcc "$(basename "$src")" 2>&1)
if [ $? -eq 0 ]; then
    packihx "$base.ihx" > "$base.hex" 2>/dev/null
    { cat "$base.lst" 2>/dev/null; echo "Errors: none"; } > "$base.tmp"
else
    touch "$base.hex"
    { printf '%s\n' "$msg"; echo "Errors: $(printf '%s\n' "$msg" | grep -c 'error')"; } > "$base.tmp"
fi
mv "$base.tmp" "$base.lst"
