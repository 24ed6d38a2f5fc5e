using System;
using System.Collections.Generic;
using UnityEngine;
using UTML;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>019_UTML: a GameObject tree to UTML XML and back.</summary>
    [Collection("Engine")]
    public class Utml019Tests
    {
        public enum Mood { Calm, Happy }

        [Serializable]
        public class Nested
        {
            public string label;
            public float weight;
            /// <summary>
            /// A dictionary property inside the nested class; only the last check, on separate
            /// default instances, looks at it.
            /// </summary>
            public Dictionary<string, int> Table { get; set; } = new Dictionary<string, int>();
        }

        public class Sample : MonoBehaviour
        {
            public int count;
            public string title;
            public Mood mood;
            public List<int> numbers = new List<int>();
            public Nested nested = new Nested();
            public GameObject target;
            public List<GameObject> targets = new List<GameObject>();
            public Dictionary<string, int> table = new Dictionary<string, int>();
            /// <summary>
            /// Private but serialized, and reachable only through Hidden, so the check covers
            /// private SerializeField members.
            /// </summary>
            [SerializeField] private bool m_Hidden;
            public bool Hidden { get => m_Hidden; set => m_Hidden = value; }
        }

        /// <summary>
        /// The root gets this derived type, and the copy is read back as DerivedSample.
        /// </summary>
        public class DerivedSample : Sample { }

        [Fact]
        public void Utml_WritesATreeAndRebuildsItWithFieldsAndReferences()
        {
            var root = new GameObject("root");
            var child = new GameObject("child");
            child.transform.SetParent(root.transform);
            child.SetActive(false);
            child.layer = 5;
            child.transform.localPosition = new Vector3(1, 2, 3.5f);
            child.transform.localScale = new Vector3(2, 2, 2);
            // Made with a RectTransform so its sizeDelta and anchoredPosition are carried too.
            var panel = new GameObject("panel", typeof(RectTransform));
            panel.transform.SetParent(root.transform);
            ((RectTransform)panel.transform).sizeDelta = new Vector2(30, 40);
            ((RectTransform)panel.transform).anchoredPosition = new Vector2(5, 6);
            var sample = root.AddComponent<DerivedSample>();
            sample.count = 3;
            // The angle brackets must be escaped in the XML and come back unchanged.
            sample.title = "hello <world>";
            sample.mood = Mood.Happy;
            sample.numbers.AddRange(new[] { 4, 5 });
            sample.nested.label = "n";
            sample.nested.weight = 1.5f;
            sample.target = child;
            // The null entry must survive as null next to the reference.
            sample.targets.AddRange(new[] { null, child });
            sample.Hidden = true;

            var mapper = new UtmlMapperInstancer();
            var xml = mapper.ToUtml(root);
            Assert.Contains("data:count=\"3\"", xml);
            Assert.Contains("src=\"id://", xml);
            // The trailing space makes the pattern match the target element but not targets.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(xml, "<target "));

            var byId = new Dictionary<string, GameObject>();
            var pending = new List<(ParsedMember member, object owner, string id)>();
            mapper.GetUnityObject = (uri, member, owner) => { pending.Add((member, owner, uri.Host)); return null; };
            var copy = mapper.ToObject(xml);
            // true includes inactive objects, so the disabled child's element is found too.
            foreach (var e in copy.GetComponentsInChildren<UtmlElement>(true)) byId[e.id] = e.gameObject;
            foreach (var (member, owner, id) in pending) member.SetValue(owner, byId[id]);

            var loaded = copy.GetComponent<DerivedSample>();
            Assert.Equal((3, "hello <world>", Mood.Happy), (loaded.count, loaded.title, loaded.mood));
            Assert.Equal(new[] { 4, 5 }, loaded.numbers);
            Assert.Equal(("n", 1.5f), (loaded.nested.label, loaded.nested.weight));
            Assert.True(loaded.Hidden);
            Assert.Equal("child", loaded.target.name);
            // The reference points to the rebuilt child in the copy, not to the original.
            Assert.Same(copy.transform.GetChild(0).gameObject, loaded.target);
            Assert.Equal(new[] { null, loaded.target }, loaded.targets);
            Assert.False(loaded.target.activeSelf);
            Assert.Equal(5, loaded.target.layer);
            Assert.Equal((new Vector3(1, 2, 3.5f), new Vector3(2, 2, 2)), (loaded.target.transform.localPosition, loaded.target.transform.localScale));
            var rect = (RectTransform)copy.transform.GetChild(1);
            Assert.Equal((new Vector2(30, 40), new Vector2(5, 6)), (rect.sizeDelta, rect.anchoredPosition));
            var again = mapper.ToObject(xml).GetComponent<DerivedSample>(); // dictionaries are skipped, not given one shared default
            Assert.True(again.table != loaded.table && again.nested.Table != loaded.nested.Table);

            UnityEngine.Object.Destroy(root);
            UnityEngine.Object.Destroy(copy);
            UnityEngine.Object.Destroy(again.gameObject);
            // Destroy only takes effect at the end of a frame, so one frame is run to carry out
            // all three.
            EngineHost.Frame();
        }
    }
}
