#!/bin/bash
# Builds the program if needed and starts it in its output folder, where model_images/ and the
# shape data lie; under xvfb-run when no display is set.
set -e
cd "$(dirname "$0")"
dotnet build FunctionalSubstructure.csproj -nologo -v q >/dev/null
cd bin/Debug/net48
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a -s "-screen 0 1280x1024x24" mono FunctionalSubstructure.exe
else
    exec mono FunctionalSubstructure.exe
fi
