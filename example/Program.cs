// The start: builds the scene, runs one frame, presses Host, then plays the typed commands from standard input.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        Scene scene = Scene.Build(args.Length > 0 ? int.Parse(args[0]) : -1);
        scene.Host();
        Commands commands = new Commands(scene);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(commands.Execute(line));
        }
    }
}
