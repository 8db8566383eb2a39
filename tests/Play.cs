using UnityEngine;
using Xunit;

// Tests share the engine's static state, so they run one at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    // The start as a player has it: the scene built, one frame, Host pressed, then a few frames.
    public static Commands Start(int seed = 42, int frames = 2)
    {
        Scene scene = Scene.Build(seed);
        scene.Host();
        Commands commands = new Commands(scene);
        commands.Execute("wait " + frames);
        return commands;
    }

    public static void Run(this Commands commands, params string[] lines)
    {
        foreach (string line in lines)
        {
            commands.Execute(line);
        }
    }

    public static Game Game(this Commands commands)
    {
        return commands.scene.game;
    }
}
