#!/usr/bin/env bash
# Builds the four SpriteFonts of src/Content/Fonts from the .spritefont descriptions beside this file,
# with MonoGame's content builder (the NuGet tool dotnet-mgcb) and Debian's fonts-dejavu-core.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
tools="$(mktemp -d)"
dotnet tool install dotnet-mgcb --version 3.8.3 --tool-path "$tools" >/dev/null
out="$here/../../src/Content/Fonts"
mkdir -p "$out"
cd "$here"
args=(/platform:DesktopGL /outputDir:"$out" /intermediateDir:"$tools/obj" /importer:FontDescriptionImporter /processor:FontDescriptionProcessor)
for font in small medium large xLarge; do args+=(/build:"$font.spritefont"); done
"$tools/mgcb" "${args[@]}"
