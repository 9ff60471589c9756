/*
 * The start: does the launcher's part on the stand-in device, then passes lines from standard
 * input to it (tap ID, type ID TEXT, screen), printing the screen after each.
 */
using System;
using Emulator;
using Project_Carma;

Device.Launch(typeof(MainActivity).Assembly);
Console.WriteLine(Device.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 3);
    if (words[0] == "tap" && words.Length > 1)
    {
        Device.Tap(words[1]);
    }
    else if (words[0] == "type" && words.Length > 1)
    {
        Device.Type(words[1], words.Length > 2 ? words[2] : "");
    }
    else if (words[0] != "screen")
    {
        Console.WriteLine("commands: tap ID, type ID TEXT, screen");
        continue;
    }
    Console.WriteLine(Device.Screen());
}
