#!/bin/sh
# Stand-in for Playwright's browser download: lays out the browser folder so that
# `playwright install` (run by MainLayout.LogIn_Click before it opens Chromium) finds every browser
# present and returns 0 offline. For each browser that the browsers.json of the app's
# Microsoft.Playwright package installs by default: the folder <name>-<revision> with empty
# INSTALLATION_COMPLETE and DEPENDENCIES_VALIDATED files (only Chromium ever runs); in the chromium
# and headless-shell folders the executable is a link to Debian's chromium (installed with xvfb
# where missing; a headed launch needs a display: `xvfb-run -a`).
#   stubs/playwright-browsers.sh      prints the folder: $PLAYWRIGHT_BROWSERS_PATH, else ~/.cache/ms-playwright
# Run the app with that PLAYWRIGHT_BROWSERS_PATH and PLAYWRIGHT_SKIP_BROWSER_GC=1 (the folder must stay writable).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
version=$(sed -n 's/.*Include="Microsoft.Playwright" Version="\([^"]*\)".*/\1/p' "$root/001_TorsaVel/src/TorsaVel.csproj")
pkg="${NUGET_PACKAGES:-$HOME/.nuget/packages}/microsoft.playwright/$version/.playwright"
[ -d "$pkg" ] || pkg="$root/001_TorsaVel/src/bin/Debug/net10.0/.playwright"
case "$(uname -m)" in
    aarch64|arm64) arch=arm64; chrome=chrome-linux-arm64; shell=chrome-headless-shell-linux-arm64 ;;
    *) arch=x64; chrome=chrome-linux64; shell=chrome-headless-shell-linux64 ;;
esac
if [ ! -x /usr/lib/chromium/chromium ] || ! command -v xvfb-run >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq chromium xvfb >/dev/null
fi

dir="${PLAYWRIGHT_BROWSERS_PATH:-$HOME/.cache/ms-playwright}"
"$pkg/node/linux-$arch/node" -e '
    for (const b of require(process.argv[1]).browsers)
        if (b.installByDefault) console.log(b.name.replace(/-/g, "_") + "-" + b.revision);' "$pkg/package/browsers.json" |
while read -r folder; do
    mkdir -p "$dir/$folder"
    case "$folder" in
        chromium-*) mkdir -p "$dir/$folder/$chrome" && ln -sf /usr/lib/chromium/chromium "$dir/$folder/$chrome/chrome" ;;
        chromium_headless_shell-*) mkdir -p "$dir/$folder/$shell" && ln -sf /usr/lib/chromium/chromium "$dir/$folder/$shell/chrome-headless-shell" ;;
    esac
    touch "$dir/$folder/INSTALLATION_COMPLETE" "$dir/$folder/DEPENDENCIES_VALIDATED"
done
echo "$dir"
