/*
 * Builds the astar sample scene the way the Player builds it, then steps the engine's frame loop
 * with EngineHost.RunUntil and checks the agent's route and the monster's sight from values
 * sampled once per frame. The first test follows a whole run to the game over panel and then waits
 * for the profile log. The second moves the monster behind the agent's route and checks that it
 * never sees the agent. Each test destroys every root it built in finally, so later tests in the
 * Engine collection start without them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>016_Astar: the A* test scene, built as the Player builds it (--scene astar) and run through the frame loop.</summary>
    [Collection("Engine")]
    public class Astar016Tests
    {
        [Fact]
        public void Scene_AnAgentWalksTheMap_AndTheMonsterWandersSeesItWithinRangeAndChasesItToTheGameOver()
        {
            var logs = new List<string>();
            // Messages are captured so the last assertion can wait for the profile line; the
            // handler is detached in finally so it doesn't outlive the test.
            Application.LogCallback onLog = (message, trace, type) => logs.Add(message);
            Application.logMessageReceived += onLog;
            var roots = Seltevel.Player.Samples.Build("astar", new Seltevel.Player.Settings()); // as the Player builds it for --scene astar
            // Roots are found by name; a missing root gives null, and the lines after it throw.
            GameObject Root(string name) => Array.Find(roots, r => r.name == name);
            var panel = Root("GameOver").transform.GetChild(0).gameObject;
            var agentObject = Root("Map").transform.Find("Agent").gameObject;
            var monsterObject = Root("Monster");
            var monster = monsterObject.GetComponent<Monster>();
            try
            {
                var start = monsterObject.transform.position;
                bool found = false, wandered = false;
                var track = new List<Vector3>();
                // The predicate runs once per frame for up to 1800 frames and stops when the game
                // over panel shows. found and wandered latch with |=, so one frame of either is
                // enough. wandered counts only before the monster finds the agent, so the chase
                // itself can't satisfy it.
                Assert.True(EngineHost.RunUntil(() =>
                {
                    found |= monster.IsFound;
                    wandered |= !found && (monsterObject.transform.position != start || monsterObject.transform.eulerAngles.y != 0f);
                    track.Add(agentObject.transform.position);
                    return panel.activeSelf;
                }, 1800));
                Assert.True(wandered && found);
                Assert.True((agentObject.transform.position - monsterObject.transform.position).magnitude < 0.6f);
                // The agent must pass within 0.7 of x = 6, and every such point must lie beyond z
                // = 8.5. For example (6, 0, 9) passes and (6, 0, 4) fails, so the route crosses
                // that band only at its far end.
                Assert.Contains(track, p => Math.Abs(p.x - 6f) < 0.7f);
                Assert.All(track, p => Assert.True(Math.Abs(p.x - 6f) > 0.7f || p.z > 8.5f, p.ToString()));
                // After the game over, the frame loop keeps running for up to 600 more frames
                // until a profile line is logged.
                Assert.True(EngineHost.RunUntil(() => logs.Exists(l => l.StartsWith("[AstarProfile]/")), 600));
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                foreach (var root in roots) UnityEngine.Object.DestroyImmediate(root);
            }
        }

        [Fact]
        public void Scene_TheMonsterDoesNotSeeTheAgentBehindTheWall()
        {
            var roots = Seltevel.Player.Samples.Build("astar", new Seltevel.Player.Settings());
            var agent = Array.Find(roots, r => r.name == "Map").transform.Find("Agent");
            var monster = Array.Find(roots, r => r.name == "Monster").GetComponent<Monster>();
            // The monster is placed at x = 7.5 with its random move and rotate set to zero, so it
            // stays where it was put.
            monster.transform.position = new Vector3(7.5f, 0f, 3f);
            monster.rndMove = monster.rndRotate = 0f;
            try
            {
                float nearest = float.MaxValue;
                Assert.True(EngineHost.RunUntil(() =>
                {
                    // Distance is only sampled while the agent is at x < 5.5, the side away from
                    // the monster.
                    if (agent.position.x < 5.5f) nearest = Math.Min(nearest, (agent.position - monster.transform.position).magnitude);
                    // The run ends as soon as the monster finds the agent or the agent gets past z
                    // = 8.5.
                    return monster.IsFound || agent.position.z > 8.5f;
                }, 1800));
                // The agent must have come closer than 4.5 and still not be found; the message
                // gives the figures on failure.
                Assert.True(nearest < 4.5f && !monster.IsFound, $"{nearest} {agent.position}");
            }
            finally
            {
                foreach (var root in roots) UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
