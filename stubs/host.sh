#!/bin/sh
# Stands in for the device's file system: /Application is the app package (src/, with its
# content in src/Content/) and /Documents its writable store. Runs the command it is given.
here=$(cd "$(dirname "$0")/.." && pwd)
ln -sfn "$here/src" /Application
mkdir -p /Documents
exec "$@"
