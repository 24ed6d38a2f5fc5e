using System;
using System.Threading;
using System.Threading.Tasks;
using MINEZA;
using MINEZA.Utils;
using Seltevel.Servers;
using UnityEngine;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>001_sample: the MINEZA SDK's jobs, through its own code, against the web API stand-in on 127.0.0.1.</summary>
    [Collection("Engine")]
    public class MinezaSdkTests
    {
        /// <summary>Runs frames (the main thread's continuations) until the task ends.</summary>
        public static void Wait(Task task, int seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!task.IsCompleted && DateTime.UtcNow < deadline)
            {
                EngineHost.Frame();
                Thread.Sleep(1);
            }
            Assert.True(task.IsCompleted, "timed out");
            task.GetAwaiter().GetResult();
        }

        public static T Wait<T>(Task<T> task)
        {
            Wait((Task)task);
            return task.Result;
        }
    }
}
