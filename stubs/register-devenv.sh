#!/bin/sh
# Points SampleBrowser at the devenv.exe stand-in (stubs/devenv, built to stubs/devenv/bin/):
# writes InstallDir of the IDE versions it reads (8.0, 9.0, 10.0, 11.0) into Mono's registry
# files under $MONO_REGISTRY_PATH (default /etc/mono/registry), in the Wow6432Node key that
# 64-bit Mono reads and in the plain key that 32-bit Mono reads.
set -e
dir="$(cd "$(dirname "$0")" && pwd)/devenv/bin/"
software="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software"
for v in 8.0 9.0 10.0 11.0; do
    for key in "$software/wow6432node/microsoft/visualstudio/$v" "$software/microsoft/visualstudio/$v"; do
        mkdir -p "$key"
        echo "<values><value name=\"InstallDir\" type=\"string\">$dir</value></values>" > "$key/values.xml"
    done
done
