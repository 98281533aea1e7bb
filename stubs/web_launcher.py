# Stand-in for the Python desktop client: prints the arguments and working folder it got, appends them to web_launcher.log beside it, exits 0.
import os, sys
line = " ".join(sys.argv[1:]) + " in " + os.getcwd()
print(line)
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "web_launcher.log"), "a", encoding="utf-8") as log: log.write(line + "\n")
