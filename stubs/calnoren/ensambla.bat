#!/bin/sh
# Stand-in for the user's ensambla.bat (the suite's install folder holds it): assembles FILE.asm
# with Debian's as31 into FILE.lst and FILE.hex; each assembler error becomes a '*' line of the
# listing, which Calnoren51 turns red.
src="$1"; base="${src%.*}"
cd "$(dirname "$src")" || exit 1
msg=$(as31 -l "$(basename "$src")" 2>&1)
if [ $? -ne 0 ]; then
    { cat "$base.lst" 2>/dev/null; printf '%s\n' "$msg" | grep -v '^Begin Pass' | sed 's/^/* /'; } > "$base.tmp"
    mv "$base.tmp" "$base.lst"
    touch "$base.hex"
fi
