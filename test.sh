#!/usr/bin/env bash
# Builds the library, the WPF program and the tests, then runs the tests under Mono with a
# registry and a temporary folder of their own: Mono's machine hive (MONO_REGISTRY_PATH), its
# user hive (under HOME) and TMPDIR point into one temporary folder, removed at the end, so the
# machine's registry is left alone.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Security.slnx
run=$(mktemp -d)
trap 'rm -rf "$run"' EXIT
mkdir -p "$run/home" "$run/machine" "$run/tmp"
HOME="$run/home" MONO_REGISTRY_PATH="$run/machine" TMPDIR="$run/tmp" MONO_IOMAP=all \
    dotnet test Security.slnx --no-build
