#!/bin/bash
# Builds everything and runs all the tests. The tests run under Mono; those that need the card start
# a serial line (socat) and the stand-in card by themselves. Mono's SerialPort opens the line's
# pseudo-terminal only with stubs/ptyshim preloaded, which is built here.
set -euo pipefail
cd "$(dirname "$0")"

mkdir -p stubs/ptyshim/bin
gcc -shared -fPIC -o stubs/ptyshim/bin/ptyshim.so stubs/ptyshim/ptyshim.c -ldl
dotnet build Calvero.Model923.Diagnostics.slnx
LD_PRELOAD="$PWD/stubs/ptyshim/bin/ptyshim.so" dotnet test Calvero.Model923.Diagnostics.slnx --no-build "$@"
