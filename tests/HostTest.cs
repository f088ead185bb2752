using System;
using System.IO;
using SmokingMod.Example;
using UnityEngine;
using Xunit;

// The host's state is static, as the engine's is, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmokingMod.Tests;

// Starts the plug-in through the example's host, as the program does, with a config folder of its
// own, and keeps what the plug-in logs.
public abstract class HostTest : IDisposable
{
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new StringWriter();

    protected HostTest()
    {
        Console.SetOut(log);
        Host = new Host(Folder);
    }

    protected string Folder { get; } = Directory.CreateTempSubdirectory().FullName;
    protected Host Host { get; set; }
    protected string Log => log.ToString();

    protected static float Distance(Vector3 a, Vector3 b) => Mathf.Sqrt(Vector3.Dot(a - b, a - b));

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(Folder, true);
    }
}
