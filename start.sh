#!/usr/bin/env bash
# Starts the simulator the way a user does, after a build (bash test.sh or dotnet build ObdaNia.sln):
# lays out under run/ the installed viewer that the code reads (version.ini under
# LocalApplicationData, the versioned viewer folder under ProgramFiles(x86)), starts the stand-ins
# (the LineShaft hub; the viewer server, which checks login tokens with the program's
# authentication mock service, and serves the viewer downloads over HTTPS) and then ObdaNia.exe
# under xvfb. The server to type in the login window is 127.0.0.1:<port>.
#   usage: bash start.sh [viewer-server port, default 8580]
set -euo pipefail
cd "$(dirname "$0")"
port=${1:-8580}
version=3.1
run=$PWD/run
user=$run/local/Selvatia.3/Miv
viewer=$run/pf/Selvatia.3/Miv/$version
mkdir -p "$user" "$viewer"
# Some readers spell the folder MIV; the file system here minds the case.
ln -sfn Miv "$run/local/Selvatia.3/MIV"
ln -sfn Miv "$run/pf/Selvatia.3/MIV"
printf '[SERVER 127.0.0.1:%s]\nMIV=%s\n' "$port" "$version" > "$user/version.ini"
cp bin/LineShaftWrapper.dll bin/LineShaftCCWUVIntImpl.dll stubs/Viewer/ExamsOut.dic "$viewer/"
# The viewer program is not rebuilt: an empty file stands where its setup puts it, under both
# spellings its readers use.
touch "$viewer/Miv2Lib.exe"
ln -sfn Miv2Lib.exe "$viewer/MIV2Lib.exe"

# The viewer deployment downloads over HTTPS: a certificate for the viewer server, trusted by the
# program's mono (its settings and trust store are under run/config).
export XDG_CONFIG_HOME=$run/config
if [ ! -f "$run/server.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
    -keyout "$run/key.pem" -out "$run/cert.pem" 2>/dev/null
  openssl pkcs12 -export -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 \
    -inkey "$run/key.pem" -in "$run/cert.pem" -out "$run/server.pfx"
  cert-sync --quiet --user "$run/cert.pem"
fi

# The wrappers attach only to a process named LineShaft.
cp "$(readlink -f "$(command -v mono)")" bin/LineShaft
bin/LineShaft bin/LineShaft.exe & hub=$!
auth=$(sed -n 's/.*"AuthenticationMockServicePort" value="\([0-9]*\)".*/\1/p' bin/ObdaNia.exe.config)
mono bin/ViewerServer.exe "$port" "" "http://127.0.0.1:$auth/PreLoginService.svc" "$run/server.pfx" & server=$!
trap 'kill $hub $server' EXIT
sleep 1

# xvfb-run is a sh script, and sh drops ProgramFiles(x86) from the environment: env sets it after.
xvfb-run -a env MONO_IOMAP=all XDG_DATA_HOME="$run/local" "ProgramFiles(x86)=$run/pf" mono bin/ObdaNia.exe
