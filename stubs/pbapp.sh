#!/bin/sh
# Stand-in for the PowerBuilder application that PBCall starts, which can't be had here.
# Appends the arguments it got, as one line, to pbapp.log in its working folder,
# stays up a few seconds so that a restart can be seen, and exits.
echo "$*" >> pbapp.log
sleep 3
