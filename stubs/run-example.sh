#!/bin/sh
# Runs the library's example (example/InstallerExample) against the stand-ins, on a fresh
# machine state: the registry stand-in seeded with the installed engine, update manager and
# product folders (holding the host stand-ins), and the local server (stubs/server/server.py).
#   stubs/run-example.sh                   the whole workflow for product BRR
#   stubs/run-example.sh cancel            Cancel during a (slowed) download
#   stubs/run-example.sh unknown-product   a server that does not know the product
set -e
cd "$(dirname "$0")/.."
dotnet build example/InstallerExample -nologo -v q
run=$(mktemp -d)
export TMPDIR=$run REGISTRY_STUB_ROOT=$run/registry STUB_RECORD=$run/record.txt
export PATH="$PWD/stubs/hosts:$PATH"
machine=$run/machine
mkdir -p "$machine/McInst" "$machine/UPDMGR" "$machine/BraraRio" "$run/empty"
cp stubs/hosts/mcinst.exe "$machine/McInst/"
cp stubs/hosts/updmgr.exe "$machine/UPDMGR/"
cp stubs/hosts/verifyinstall.exe stubs/hosts/Dashboard.exe "$machine/BraraRio/"
python3 stubs/registry/seed.py \
  'SOFTWARE\ZenleRen\McInst\InstallSettings' 'Install Dir' "$machine/McInst/mcinst.exe" \
  'SOFTWARE\ZenleRen\McInst\InstallSettings' 'Version' '1.0.0.0' \
  'SOFTWARE\ZenleRen\UPDMGR\InstallSettings' 'Install Dir' "$machine/UPDMGR" \
  'SOFTWARE\ZenleRen\UPDMGR\InstallSettings' 'Version' '1.0.0.0' \
  'SOFTWARE\ZenleRen\BraraRio\InstallInfo' 'InstallDir' "$machine/BraraRio" \
  'SOFTWARE\ZenleRen\BraraRio\InstallInfo' 'InstalledVersion' '1.0.0.0'
case ${1:-} in
  cancel) server_args="--chunk-delay 1" ;;
  unknown-product) server_args="--data $run/empty" ;;
  *) server_args= ;;
esac
python3 stubs/server/server.py --port 8085 --reports "$run/reports" $server_args > "$run/server.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
until grep -q listening "$run/server.log"; do sleep 0.2; done
status=0
mono example/InstallerExample/bin/Debug/net48/InstallerExample.exe ${1:-} || status=$?
echo "--- the stand-ins' record ($STUB_RECORD)"
cat "$STUB_RECORD" 2>/dev/null || true
echo "--- analytics events in the log ($run/BraraRioInstaller.log)"
grep -o '"event": "[^"]*"' "$run/BraraRioInstaller.log" || true
echo "--- example exit code: $status"
