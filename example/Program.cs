// The example: does Unity's part for the game. It builds the scene and runs it in real time, takes
// a user's commands from standard input, one a line, and after each prints what the screen shows.
// End of input ends it.
using System;

using var scene = new GameScene { RealTime = true };
Print(null);
string command;
while ((command = Console.ReadLine()) != null)
    Print(scene.Do(command));

void Print(string said)
{
    Console.WriteLine("----");
    if (said != null)
        Console.WriteLine(said);
    foreach (var line in scene.Screen())
        Console.WriteLine(line);
}
