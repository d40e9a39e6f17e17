// The start: loads the game scene with the nickname of the first argument, then plays one step
// per line of standard input and prints the screen after each, until the input ends or the match
// has left to the menu.
using System;

GameScene.Load(args.Length > 0 ? args[0] : null);
Console.WriteLine(GameScene.Screen());

string line;
while (!GameScene.Session.menuRequested && (line = Console.ReadLine()) != null)
{
    GameScene.Step(line);
    Console.WriteLine(GameScene.Screen());
}
