#!/usr/bin/env bash
# stand-in for the contactless reader device: vpcd, a virtual reader of Debian's vsmartcard-vpcd,
# under the PC/SC service pcscd, named so that vpcd shows "SpringCard Virtual Contactless 00 00"
# and "... 00 01". It can be run again harmlessly.
set -e
if ! dpkg -s pcscd vsmartcard-vpcd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq pcscd vsmartcard-vpcd >/dev/null
fi
sed -i 's/^FRIENDLYNAME.*/FRIENDLYNAME "SpringCard Virtual Contactless"/' /etc/reader.conf.d/vpcd
pgrep -x pcscd >/dev/null || pcscd
