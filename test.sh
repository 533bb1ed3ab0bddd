#!/bin/sh
# Builds every part into out/ and runs the tests under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q
gcc -shared -fPIC -o out/modemshim.so stubs/board/modemshim.c -ldl
trap 'sh out/board.sh stop; rm -rf /tmp/calnoren-test-*' EXIT
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a -s "-screen 0 1280x1024x24" env LD_PRELOAD="$PWD/out/modemshim.so" mono "$runner" out/Tests.dll -noshadow -parallel none "$@"
