#!/bin/bash
# Stand-in for a device's test program, which the console runs and judges by its exit code.
# devtest.sh CODE [WAIT] [...] [LOGFILE] exits with CODE after WAIT seconds, when given; CODE and
# WAIT may share the first argument ("1 3"). A last argument that is not a number is the log
# file: one line is appended to it, with the path's backslashes turned into slashes.
set -- $1 "${@:2}"
[[ $2 =~ ^[0-9]+$ ]] && sleep "$2"
log=${!#}
if [ $# -gt 1 ] && ! [[ $log =~ ^-?[0-9]+$ ]]; then
    echo "$(date '+%Y-%m-%d %H:%M:%S') [devtest] $*" >> "${log//\\//}"
fi
exit "$1"
