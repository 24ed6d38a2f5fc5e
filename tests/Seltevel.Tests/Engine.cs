using System;
using System.Threading;
using Seltevel.Servers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seltevel.Tests
{
    /// <summary>
    /// The engine as the Player starts it: the log collector stand-in on 127.0.0.1, SLogger pointed at it,
    /// and the program's [RuntimeInitializeOnLoadMethod] methods run.
    /// </summary>
    public sealed class EngineFixture : IDisposable
    {
        public static readonly System.Reflection.Assembly Program = typeof(SLog).Assembly;
        public LogCollector Collector { get; }

        public EngineFixture()
        {
            Collector = new LogCollector(0);
            SLogger.networkServerAddress = "127.0.0.1";
            SLogger.networkServerPort = Collector.Port;
            EngineHost.Boot(Program);
            EngineHost.SceneLoaded(Program);
        }

        public void Dispose()
        {
            EngineHost.Quit();
            Thread.Sleep(1100);
            Collector.Dispose();
        }
    }

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture> { }
}
