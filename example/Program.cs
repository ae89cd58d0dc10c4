// The host program: builds the Start scene, runs frames in real time and takes the user's actions
// from standard input while the frames go on. The end of input ends the run.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        var host = new Host(Console.Out);
        host.Start();
        string seed = Environment.GetEnvironmentVariable("GAME_SEED");
        if (!string.IsNullOrEmpty(seed)) UnityEngine.Random.InitState(int.Parse(seed));

        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!host.Finished)
        {
            double now = clock.Elapsed.TotalSeconds;
            if (host.Idle)
            {
                if (lines.TryTake(out string line)) host.Enqueue(line);
                else if (lines.IsCompleted) break;
            }
            host.Step((float)(now - last));
            last = now;
            Thread.Sleep(15);
        }
        return 0;
    }
}
