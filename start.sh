#!/usr/bin/env bash
# Builds the program, starts its services, lays out the working folder work/ and runs one batch in it.
# Drop NLM files and their PDFs into work/vendor/feed (the vendor's SFTP site) and run this again.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q src/ProcessSitecoreNLM.csproj
bash services.sh
mkdir -p work/vendor/feed work/vendor/archive work/vendor/error work/nlm/sync work/nlm/input \
  work/nlm/processed work/nlm/error work/newsml/output work/newsml/drop
cd work
MONO_IOMAP=all mono ../src/bin/Debug/net48/ProcessSitecoreNLM.exe
