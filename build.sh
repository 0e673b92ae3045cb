#!/bin/sh
# Builds every part into build/ (see README.md); "./build.sh test" then runs the tests under Xvfb.
set -e
cd "$(dirname "$0")"
mkdir -p build/2016 build/600
for lib in modxapi win32; do
    gcc -shared -fPIC -O2 -o build/lib$lib.so stubs/native/$lib.c
done
dotnet build IXRARIX.slnx -nologo -v q
# Beside each add-in and commands assembly: the native stand-ins, the dllmap that reaches the
# Windows one, and the art the code names.
for dir in build/2016 build/600; do
    cp build/libmodxapi.so build/libwin32.so "$dir"
    for assembly in "$dir"/*.dll; do
        cp stubs/native/win32.dll.config "$assembly.config"
    done
    for image in SMP VEWare Toolkit VE About Help Guidance www; do
        cp art/blank.gif "$dir/$image.gif"
    done
done
cp art/vetoolbar.bmp build/600/
if [ "$1" = test ]; then
    MONO_IOMAP=all xvfb-run -a dotnet test tests/Tests.csproj -nologo
fi
