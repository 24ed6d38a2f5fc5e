/*
 * Runs ProgramTest's scripted SDK walk against a local web API server. It passes only if the walk
 * logged no error, exception or assert, logged DONE, and left the server with no users.
 */
using System;
using System.Collections.Generic;
using MINEZA.Test;
using Seltevel.Servers;
using UnityEngine;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>011_MINEZATest: ProgramTest's scripted walk of the MINEZA SDK, against the web API stand-in.</summary>
    [Collection("Engine")]
    public class ProgramTest011Tests
    {
        [Fact]
        public void Run_WalksTwoAccountsFromStartToDoneWithEveryAssertHolding()
        {
            using var server = new MinezaWebApi(0, 5200);
            var errors = new List<string>();
            var done = false;
            // The threaded log event can fire off the main thread, so errors is locked while it is
            // written.
            Application.LogCallback onLog = (message, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) lock (errors) errors.Add(message);
                if (message == "DONE") done = true;
            };
            Application.logMessageReceivedThreaded += onLog;
            try
            {
                // Points the script at this test's server.
                ProgramTest.s_Host = server.Address.ToString();
                // Waits on the walk's task with a limit of 300; the handler is removed in finally,
                // so a failed walk leaves no listener on the static log event.
                Frames.Wait(new ProgramTest().Run(), 300);
            }
            finally { Application.logMessageReceivedThreaded -= onLog; }

            Assert.Empty(errors);
            Assert.True(done);
            // A count of 0 shows the walk removed the accounts it created.
            Assert.Equal(0, server.UserCount);
        }
    }
}
