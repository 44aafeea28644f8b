// Stand-in for the Unity player: boots the game, then reads the input device from standard input.
using System;

static class Program
{
    static void Main(string[] args)
    {
        Host.Boot(args.Length > 0 ? args[0] : "");
        string line;
        while (!Host.quitting && (line = Console.ReadLine()) != null)
            try { Host.Run(line); } catch (ArgumentException e) { Console.Error.WriteLine(e.Message); }
        Host.Quit();
    }
}
