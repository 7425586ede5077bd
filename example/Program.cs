// The start: loads the plug-in as the loader would, wakes the game around it, then runs one
// command a line from standard input and prints the build menu after each (see README.md).
using System;
using System.IO;

Host.Load(Path.Combine("BepInEx", "config"));
Host.WakeGame();
Console.WriteLine(Host.Describe());

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try
    {
        Host.Run(line.TrimEnd('\r'));
    }
    catch (ArgumentException e)
    {
        Console.WriteLine(e.Message);
    }
    Console.WriteLine(Host.Describe());
}

Host.Unload();
