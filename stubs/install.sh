#!/bin/bash
# Stand-in for the program's installer: writes the settings it leaves in HKCU\Software\TelsaVio
# into Mono's registry (~/.mono/registry). Usage: bash stubs/install.sh [prefix]
prefix=${1:-http://*:8082/}
csharp -e "var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\\TelsaVio\");
key.SetValue(\"Copies\", \"1\"); key.SetValue(\"prefString\", \"$prefix\"); key.SetValue(\"PrinterName\", \"null\"); key.Close();"
