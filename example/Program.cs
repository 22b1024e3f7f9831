/*
 * Passes standard input lines to the main loop through a queue. The loop runs a frame about every
 * 16 ms with the measured time since the last frame, then acts on the queued commands; unknown
 * lines are ignored.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does Unity's part: builds the scene and runs its frames in real time, with standard input as
/// the player's clicks and keys, until it ends or reads "exit".
/// </summary>
static class Program
{
    static void Main()
    {
        Game game = new Game(5053);
        ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        // A background thread, so its blocking ReadLine cannot keep the process alive. End of
        // input counts as "exit".
        new Thread(() =>
        {
            string line;
            while ((line = System.Console.ReadLine()) != null && line != "exit")
            {
                commands.Enqueue(line);
            }
            commands.Enqueue("exit");
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            Thread.Sleep(16);
            Engine.Frame((float)clock.Elapsed.TotalSeconds);
            clock.Restart();
            // Commands run after the frame, so a "p" pressed here is seen by the next frame's
            // Update and cleared at that frame's end.
            while (commands.TryDequeue(out string command))
            {
                if (command == "exit")
                {
                    Application.Quit();
                    return;
                }
                if (command == "start")
                {
                    game.Manager.StartGame();
                }
                else if (command == "retry")
                {
                    game.Manager.Quit();
                }
                else if (command == "p")
                {
                    Input.PressKey("p");
                }
                else if (command == "")
                {
                    game.Print();
                }
            }
        }
    }
}
