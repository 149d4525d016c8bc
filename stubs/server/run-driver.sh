#!/usr/bin/env bash
# The game's start against a local update server: builds the Player and stubs/server, starts the
# server on a free loopback port (it points the game at itself through the persisted
# system_config.xml override in the persistent folder), runs `Player driver` with that folder
# (standard input goes to the Player: ok / cancel for a confirm box, quit), then stops the server;
# it ends with the Player's exit status.
#   stubs/server/run-driver.sh <persistent-folder> [--sdk-fail] [server options: --wrong-md5,
#       --no-upload-log, --slow <ms>, --down-for <s>, --port <n>]
set -e
if [ $# -lt 1 ]; then
    echo "usage: $0 <persistent-folder> [--sdk-fail] [--wrong-md5] [--no-upload-log] [--slow <ms>] [--down-for <s>] [--port <n>]" >&2
    exit 2
fi
folder=$(realpath -m "$1")
shift
player_args=()
server_args=()
while [ $# -gt 0 ]; do
    case "$1" in
        --sdk-fail) player_args+=("$1") ;;
        --slow|--down-for|--port) server_args+=("$1" "$2"); shift ;;
        *) server_args+=("$1") ;;
    esac
    shift
done
cd "$(dirname "$0")/../.."
dotnet build stubs/server/Server.csproj -nologo -v q -clp:ErrorsOnly
dotnet build stubs/Player/Player.csproj -nologo -v q -clp:ErrorsOnly
config="$folder/RuntimeResource/Config/system_config.xml"
rm -f "$config"
mono stubs/server/bin/Debug/net48/Server.exe --persistent "$folder" "${server_args[@]}" &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null || true' EXIT
while [ ! -f "$config" ]; do
    kill -0 $server 2>/dev/null || { echo "the server did not start" >&2; exit 1; }
    sleep 0.1
done
mono stubs/Player/bin/Debug/net48/Player.exe driver --persistent "$folder" "${player_args[@]}"
