#!/bin/sh
# Stand-in for the receipt printer: the till writes the receipt to PrintBill.txt and runs this
# script, which appends it to the printer output Printer.txt beside it.
cd "$(dirname "$0")" || exit 1
cat PrintBill.txt >> Printer.txt
