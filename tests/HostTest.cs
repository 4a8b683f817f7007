using System;
using System.IO;
using MelonLoader;
using UnityEngine;
using Xunit;

// The mod keeps static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game afresh through the example host, drives it as a player would, and reads what it printed.
public abstract class HostTest : IDisposable
{
    /// <summary>
    /// Aiming from (0,1.2,0) along +z first hits the Crate, whose box spans z 4.5 to 5.5 and y 0.5
    /// to 1.5. The Lid is the Crate's child.
    /// </summary>
    protected static readonly string[] Scene =
    {
        "box Floor 0 -0.5 0 40 1 40",
        "box Wall 0 2 10 10 4 1",
        "box Crate 0 1 5 1 1 1 rb host",
        "box Lid 0 1.6 5 0.8 0.2 0.8 rb under Crate",
        "aim right 0 1.2 0 0 0 1",
    };

    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _out = new();
    protected Host Game = null!;

    protected HostTest()
    {
        // Saved preferences would leak from one test into the next.
        if (File.Exists(MelonPreferences.FilePath)) File.Delete(MelonPreferences.FilePath);
        // Redirected before Start so the start-up output is captured too.
        Console.SetOut(_out);
        Start();
        Run(Scene);
    }

    // Starts the game and returns what it printed.
    protected string Start()
    {
        // Clearing keeps each return limited to this call's output.
        _out.GetStringBuilder().Clear();
        Game = new Host();
        return _out.ToString();
    }

    // Runs the commands and returns what they printed.
    protected string Run(params string[] commands)
    {
        _out.GetStringBuilder().Clear();
        foreach (string command in commands) Game.Run(command);
        return _out.ToString();
    }

    protected static Rigidbody Body(string name) => GameObject.Find(name)!.GetComponent<Rigidbody>()!;

    /// <summary>
    /// Puts back the real console writer.
    /// </summary>
    public void Dispose() => Console.SetOut(_console);
}
