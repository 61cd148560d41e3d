#!/bin/sh
# Builds every part and runs the tests under Mono, in Xvfb, with OpenAL Soft writing to a WAV file
# and the game stand-in of stubs/ in reach.
set -e
cd "$(dirname "$0")/.."
dotnet build SWRS_BGM.slnx -v q -nologo
out=tests/bin/Debug/net48
cat > "$out/alsoft.conf" <<CONF
[general]
drivers = wave
channels = stereo
sample-type = int16
frequency = 44100
[wave]
file = $PWD/$out/openal-out.wav
CONF
ALSOFT_CONF="$PWD/$out/alsoft.conf" LD_LIBRARY_PATH="$PWD/SWRS_BGM/bin/Debug/net48/stubs" \
    xvfb-run -a sh -c 'mono "$0/xunit.console.exe" "$0/Tests.dll" -noappdomain -parallel none -notrait Part=Program -notrait Part=Exit "$@" &&
    mono "$0/xunit.console.exe" "$0/Tests.dll" -noappdomain -parallel none -trait Part=Program "$@" &&
    mono "$0/xunit.console.exe" "$0/Tests.dll" -noappdomain -parallel none -trait Part=Exit "$@"' "$out" "$@"
