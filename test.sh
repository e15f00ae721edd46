#!/usr/bin/env bash
# Installs what the build and the tests need, builds every part into bin/ and runs all tests
# under mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null || ! command -v openssl >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth openssl
fi
dotnet restore ObdaNia.sln
dotnet build ObdaNia.sln --no-restore
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
export MONO_IOMAP=all
# The tests' settings and trusted certificates stay in a folder of their own.
export XDG_CONFIG_HOME=$PWD/bin/test-config
rm -rf "$XDG_CONFIG_HOME"
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/ObdaNia.Tests.dll -noshadow "$@"
