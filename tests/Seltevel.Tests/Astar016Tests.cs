using System;
using System.Collections.Generic;
using System.Reflection;
using AlvoVel.Astar;
using UnityEngine;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>016_Astar: the A* test scene, built as the scene holds it and run through the frame loop.</summary>
    [Collection("Engine")]
    public class Astar016Tests : SceneTest
    {
        [Fact]
        public void Scene_AnAgentWalksTheMap_AndTheMonsterWandersSeesItWithinRangeAndChasesItToTheGameOver()
        {
            var hud = Make("Tests", null, Vector3.zero, false, typeof(AstarTestController));
            var gameOver = Make("GameOver", null, Vector3.zero, false);
            var panel = Make("Panel", gameOver.transform, Vector3.zero, false);
            var floor = Make("Floor", null, new Vector3(10f, -0.5f, 10f), false, typeof(BoxCollider));
            floor.GetComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);

            var mapObject = Make("Map", null, Vector3.zero, false, typeof(AstarMap));
            var map = mapObject.GetComponent<AstarMap>();
            Set(map, "size", new Vector2Int(20, 20));
            Set(map, "unitFactor", 1f);
            var walls = Make("Walls", mapObject.transform, Vector3.zero, false);
            var wall = Make("Wall", walls.transform, new Vector3(6f, 0.5f, 4f), false, typeof(BoxCollider));
            wall.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 9f);
            Set(map, "staticObjects", new List<GameObject> { walls });

            var goal = Make("Goal", mapObject.transform, new Vector3(13f, 0f, 6f), false);
            var agentObject = Make("Agent", mapObject.transform, new Vector3(2f, 0f, 2f), false, typeof(CharacterController), typeof(AstarAgentLearnPersonality), typeof(AstarCharacterController));
            agentObject.layer = 8;
            agentObject.GetComponent<CharacterController>().radius = 0.2f;
            agentObject.GetComponent<CharacterController>().center = Vector3.up;
            var learn = agentObject.GetComponent<AstarAgentLearnPersonality>();
            typeof(AstarAgentLearnPersonality).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(learn, null);
            var agent = agentObject.GetComponent<AstarAgent>();
            Set(agent, "useMultiThread", false);
            var walker = agentObject.GetComponent<AstarCharacterController>();
            Set(walker, "characterController", agentObject.GetComponent<CharacterController>());
            Set(walker, "useMoveFromAnimation", false);
            Set(walker, "autoWalkOnAwake", true);
            walker.RotateSpeed = 2f; // the scene's value: the default 180 × degrees overshoots (notes W8)
            walker.MoveSpeed = 1.5f;
            walker.Agent = agent;
            walker.Target = goal.transform;

            var monsterObject = Make("Monster", null, new Vector3(13f, 0f, 8f), false, typeof(CharacterController), typeof(Monster));
            var monster = monsterObject.GetComponent<Monster>();
            monster.agent = monsterObject.GetComponent<CharacterController>();
            monster.agent.radius = 0.2f;
            monster.agent.center = Vector3.up;
            monster.speed = 2f;
            monster.rndMove = 0.2f;

            var logs = new List<string>();
            Application.LogCallback onLog = (message, trace, type) => logs.Add(message);
            Application.logMessageReceived += onLog;
            try
            {
                foreach (var go in new[] { hud, gameOver, floor, wall, walls, goal, agentObject, mapObject, monsterObject }) go.SetActive(true);
                var start = monsterObject.transform.position;
                bool found = false, wandered = false;
                var track = new List<Vector3>();
                Assert.True(EngineHost.RunUntil(() =>
                {
                    found |= monster.IsFound;
                    wandered |= !found && (monsterObject.transform.position != start || monsterObject.transform.eulerAngles.y != 0f);
                    track.Add(agentObject.transform.position);
                    return panel.activeSelf;
                }, 1800));
                Assert.True(wandered && found);
                Assert.True((agentObject.transform.position - monsterObject.transform.position).magnitude < 0.6f);
                Assert.Contains(track, p => Math.Abs(p.x - 6f) < 0.7f);
                Assert.All(track, p => Assert.True(Math.Abs(p.x - 6f) > 0.7f || p.z > 8.5f, p.ToString()));
                Assert.True(EngineHost.RunUntil(() => logs.Exists(l => l.StartsWith("[AstarProfile]/")), 600));
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }
    }
}
