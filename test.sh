#!/bin/bash
# Installs what the build and the tests need, builds the program and its tests, and runs them.
set -e
cd "$(dirname "$0")"
PKGS="mono-devel libmono-system-windows-forms4.0-cil libtaoframework-opengl3.0-cil xvfb xauth libgl1-mesa-dri libglx-mesa0 libgl-dev libx11-dev gcc xfonts-base"
if ! dpkg -s $PKGS >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PKGS >/dev/null
fi
dotnet build tests/Tests.csproj -nologo -v q
PACKAGES="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
RUNNER="$PACKAGES/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd tests/bin/Debug/net48
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" mono "$RUNNER" Tests.dll -parallel none -noshadow
