using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the example's host on the engine's clock, fast: frames of 50 ms without sleeping.</summary>
internal class TestHost
{
    public readonly StringWriter Output = new StringWriter();
    public readonly Host Host;

    public TestHost(int seed = 1)
    {
        Console.SetOut(Output);
        Host = new Host(Output);
        Host.Start();
        UnityEngine.Random.InitState(seed);
        Frames(1);
    }

    /// <summary>Runs the actions one after another, each followed by the frames it needs.</summary>
    public string Run(params string[] lines)
    {
        Output.GetStringBuilder().Clear();
        foreach (var line in lines) Host.Enqueue(line);
        while (!Host.Idle && !Host.Finished) Host.Step(0.05f);
        Frames(2);
        return Output.ToString();
    }

    /// <summary>Seconds of real time that RunUntil waits at most.</summary>
    public double Limit = 10;

    /// <summary>Runs the actions, then frames in real time (for HTTP and other copies) until the condition holds, or false.</summary>
    public bool RunUntil(Func<bool> condition, params string[] lines)
    {
        Run(lines);
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < Limit)
        {
            Host.Step(0.05f);
            Thread.Sleep(2);
        }
        return condition();
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count && !Host.Finished; i++) Host.Step(0.05f);
    }
}
