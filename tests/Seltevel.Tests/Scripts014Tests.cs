/*
 * Drives the AlvoVel utility layer through the running engine host, one fact per area. The areas
 * are log filtering and shipping to the collector, object, list and dictionary pools, bit packing,
 * binary stream round trips, property and text files, dictionary conversion and reflection
 * helpers, coroutine timing, application callbacks and DontDestroyOnLoad. The logger threshold,
 * pools and the engine itself are static and shared by the Engine collection, so the logging and
 * lifecycle tests undo their changes in finally blocks. Files go under per-call GUID folders in
 * the temp directory. Frames are advanced explicitly through EngineHost wherever engine work such
 * as destruction or coroutines must run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AlvoVel;
using UnityEngine;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>014_Scripts: the AlvoVel base the program's start rests on.</summary>
    [Collection("Engine")]
    public class Scripts014Tests
    {
        /// <summary>
        /// Shared engine fixture; the shipping test subscribes to its Collector to see the records
        /// that leave the logger.
        /// </summary>
        readonly EngineFixture engine;
        public Scripts014Tests(EngineFixture engine) { this.engine = engine; }

        /// <summary>
        /// A fresh GUID folder per call keeps files from different tests and runs apart. The folder
        /// is not created here, so callers create it where they need it.
        /// </summary>
        static string TempFile(string name) => Path.Combine(Path.GetTempPath(), "seltevel-tests", Guid.NewGuid().ToString("N"), name);

        // ---- logging ------------------------------------------------------------------------------------

        [Fact]
        public void SLog_PassesLevelsAtOrAboveTheThresholdWithTagsAndFormats()
        {
            var seen = new List<(SLogType type, string tag, string message)>();
            SLogger.LoggingDelegate handler = (type, tag, message) => seen.Add((type, tag, message?.ToString()));
            string error = null;
            Action<string, string> onError = (tag, message) => error = tag + ":" + message;
            Exception thrown = null;
            Action<string, Exception> onException = (tag, e) => thrown = e;
            SLog.Default.onLogging += handler;
            SLogger.onError += onError;
            SLogger.onException += onException;
            // The threshold is static and shared by the whole collection, so it is saved here and
            // put back in finally.
            var old = SLogger.logType;
            try
            {
                // At the Console threshold both the Development and the Info line pass, which the
                // first two captured entries confirm.
                SLogger.logType = SLogType.Console;
                SLog.DevelogFormat("Dev", "a {0}", 1);
                // The NT form takes no tag and logs under SLog.DEFAULT_TAG.
                SLog.InfoFormatNT("b {0}", 2);
                // Raising the threshold to Warning hides Debug and Info, so only the Warn, Error
                // and exception lines reach the handler after this.
                SLogger.logType = SLogType.Warning;
                Assert.Equal((false, false, true), (SLogger.IsDebug, SLogger.IsInfo, SLogger.IsWarning));
                SLog.Debug("Hidden", "not shown");
                SLog.Info("Hidden", "not shown");
                SLog.Warn("W", "shown");
                SLog.Error("E", "broke");
                // Printing the stack trace goes through the logger under tag X and raises
                // onException with this same exception.
                new InvalidOperationException("boom").PrintStackTrace("X");
            }
            finally
            {
                SLogger.logType = old;
                SLog.Default.onLogging -= handler;
                SLogger.onError -= onError;
                SLogger.onException -= onException;
            }

            Assert.Equal((SLogType.Development, "Dev", "a 1"), seen[0]);
            Assert.Equal((SLogType.Info, SLog.DEFAULT_TAG, "b 2"), seen[1]);
            // Skip(2) leaving exactly W, E and X shows that both Hidden calls were dropped.
            Assert.Equal(new[] { "W", "E", "X" }, seen.Skip(2).Select(s => s.tag));
            Assert.Equal("E:broke", error);
            Assert.Equal("boom", thrown.Message);
        }

        [Fact]
        public void SLogger_ShipsUnityLogLinesToTheCollector()
        {
            // A unique marker singles out this test's records among all the traffic the shared
            // collector receives.
            var marker = "ship-" + Guid.NewGuid().ToString("N");
            var got = new ManualResetEventSlim();
            var lines = new List<string>();
            // Records arrive asynchronously, so additions to the list are locked. The second,
            // end-marked record sets the event the test waits on.
            Action<Seltevel.Servers.LogRecord> onRecord = r => { if (r.Message.Contains(marker)) { lock (lines) lines.Add(r.ToString()); if (r.Message.Contains("end")) got.Set(); } };
            engine.Collector.Received += onRecord;
            try
            {
                SLog.Info("Ship", marker);
                SLog.Info("Ship", marker + " end");
                Assert.True(got.Wait(TimeSpan.FromSeconds(10)), "no record reached the collector");
            }
            finally { engine.Collector.Received -= onRecord; }
            // Excluding the end record leaves exactly one line. It must carry a D-level [Unity]
            // prefix together with the SLog text I [Ship] and the marker.
            var line = Assert.Single(lines, l => !l.Contains("end"));
            Assert.Contains($"D [Unity] ", line);
            Assert.Contains($"I [Ship] {marker}", line);
        }

        // ---- pools --------------------------------------------------------------------------------------

        class Pooled : PoolableObject<Pooled>
        {
            /// <summary>
            /// Count how often the pool calls the hooks, checked after a take, a dispose and a
            /// second take.
            /// </summary>
            public int takes, releases;
            public override void OnTake() => takes++;
            public override void OnRelease() => releases++;
        }

        [Fact]
        public void ObjectPools_ReuseReleasedObjectsAndGrowWhenEmpty()
        {
            // The pool starts with one object and grows by three when empty, with warnings turned
            // off.
            var pool = new ObjectPool<StringWriter> { initializeCount = 1, increaseCount = 3, useWarning = false };
            var first = pool.Take();
            pool.Release(first);
            // The one released object is handed back by the next Take.
            Assert.Same(first, pool.Take());
            // The pool is now empty, so this Take has to grow it and returns a different object.
            var second = pool.Take();
            Assert.NotSame(first, second);

            int created = 0, destroyed = 0;
            // onCreate runs once for the initial fill. With maxCount 1, releasing a refills the
            // pool, so releasing a second, foreign object calls onDestroy instead of keeping it.
            var delegates = new DelegatePool<object> { initializeCount = 1, maxCount = 1, onCreate = () => { created++; return new object(); }, onDestroy = _ => destroyed++ };
            var a = delegates.Take();
            delegates.Release(a);
            delegates.Release(new object());
            Assert.Equal(1, created);
            Assert.Equal(1, destroyed);

            // The element type is an array type, and arraySize sets each taken array's length. A
            // non-array type such as int makes the constructor throw.
            var arrays = new ArrayPool<int[]> { arraySize = 4, initializeCount = 1 };
            Assert.Equal(4, arrays.Take().Length);
            Assert.Throws<Exception>(() => new ArrayPool<int>());

            // Take, Dispose, Take yields the same instance, with OnTake run twice and OnRelease
            // once.
            var p = Pooled.Take();
            p.Dispose();
            Assert.Same(p, Pooled.Take());
            Assert.Equal((2, 1), (p.takes, p.releases));
        }

        class Nested : IPListDisposable
        {
            public bool disposed;
            public void Dispose() => disposed = true;
        }

        [Fact]
        public void PooledLists_ReturnCleanedToThePoolAndDisposeTheirElements()
        {
            // Disposing a pooled list disposes each IPListDisposable element and returns the list
            // emptied. The next Take therefore gets the same instance back with no items.
            var list = PList.Take<Nested>();
            var element = new Nested();
            list.Add(element);
            list.Dispose();
            Assert.True(element.disposed);
            var again = PList.Take<Nested>();
            Assert.Same(list, again);
            Assert.Empty(again);

            // ToPList copies the array into a pooled list, which the using block disposes
            // afterwards.
            using (var copy = new[] { 1, 2, 3 }.ToPList()) Assert.Equal(new[] { 1, 2, 3 }, copy);

            // Dictionaries follow the same cycle: Dispose clears the dictionary and returns it,
            // and Take reuses it.
            var dict = DictionaryPool<string, int>.Take();
            dict["a"] = 1;
            dict.Dispose();
            var dictAgain = DictionaryPool<string, int>.Take();
            Assert.Same(dict, dictAgain);
            Assert.Empty(dictAgain);
            dictAgain.Dispose();

            // Clearing the list pools drops the cached list, so the next Take builds a new one.
            ListPoolHelper.Clear();
            Assert.NotSame(again, PList.Take<Nested>());
            DictionaryPoolHelper.ClearNull();
            // Clear empties the dictionary pools, so the next Take yields a new dictionary.
            DictionaryPoolHelper.Clear();
            Assert.NotSame(dict, DictionaryPool<string, int>.Take());
            ListPoolHelper.Clear();
        }

        // ---- bits ---------------------------------------------------------------------------------------

        [Fact]
        public void BitArraysAndFlags_PackBoolsAndBits()
        {
            // FillRange(true, 3, 4) sets four bits from index 3, so indices 3 to 6 are true.
            // Enumeration still yields all ten entries.
            var bits = new BitBoolArray(10);
            bits.FillRange(true, 3, 4);
            Assert.Equal(10, bits.Count());
            Assert.Equal(new[] { 3, 4, 5, 6 }, bits.Select((v, i) => (v, i)).Where(x => x.v).Select(x => x.i));

            // On the 4 by 3 grid, FillRange(true, 1, 1, 2, 2) sets a 2 by 2 block from (1, 1) to
            // (2, 2). That is four cells, with (2, 2) inside and (3, 2) outside.
            var grid = new BitBoolArray2(4, 3);
            grid.FillRange(true, 1, 1, 2, 2);
            Assert.True(grid[2, 2]);
            Assert.False(grid[3, 2]);
            Assert.Equal(4, grid.Count(b => b));

            // 8 is binary 1000, so its only set bit is at index 3.
            Assert.Equal(3, 8.IndexOf());
            // 6 is binary 110, so the check holds whether 2 is read as a bit value or as a bit
            // index.
            Assert.True(6.Has(2));
            byte flags = 0;
            // Since byte is a value type, SetFlag returns the changed byte, which must be assigned
            // back. The clear two lines down leaves flags itself untouched.
            flags = flags.SetFlag(2, true);
            Assert.True(flags.IsFlag(2));
            Assert.False(flags.SetFlag(2, false).IsFlag(2));
        }

        // ---- binary streams -----------------------------------------------------------------------------

        enum Kind : byte { A, B, C }

        [Fact]
        public void BinaryStreams_RoundTripEveryKind()
        {
            // Every value is written into one stream and read back in the same order, so reader
            // and writer calls must stay paired one to one.
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            var bounds = new Bounds(new Vector3(1, 2, 3), new Vector3(4, 6, 8));
            var q = Quaternion.Euler(10, 20, 30);
            // Small, mid-sized and the largest 64-bit values go through the packed integer
            // writers.
            w.WritePackedUInt32(200); w.WritePackedUInt32(70000); w.WritePackedUInt64(ulong.MaxValue);
            // WriteRGB leaves out alpha, so the colour read back has alpha 255 instead of the
            // written 8.
            w.WriteRGBA(new Color32(1, 2, 3, 4)); w.WriteRGB(new Color32(5, 6, 7, 8));
            w.WriteV2(new Vector2(1, 2)); w.WriteV3(new Vector3(1, 2, 3)); w.WriteV3Int(new Vector3Int(-1, 2, 3));
            // Normals, Euler angles, halves and fixed-point values come back inexactly, so their
            // checks use tolerances from 0.001 up to 1.5, or a few decimal places.
            w.WriteNormal(new Vector3(0, 1, 0)); w.WriteNormal32(new Vector3(0.6f, -0.8f, 0)); w.WriteNormal48(new Vector3(0, 0, -1));
            w.WriteEuler24(new Vector3(90, 180, 0)); w.WriteEuler32(new Vector3(45, 90, 270)); w.WriteQ(q);
            w.WriteRect(new Rect(1, 2, 3, 4)); w.WriteBounds(bounds);
            w.WritePose(new Pose(Vector3.one, q)); w.WriteSPose(new SPose(Vector3.up, q, Vector3.one * 2));
            w.WriteHalf(-0.5f); w.WriteUHalf(0.25f); w.WriteFixed(0.5f); w.WriteUFixed(1f);
            w.WriteEC(Kind.C); w.WriteEH(Kind.B);
            // The string holds a non-ASCII character. The list writers cover two elements, one
            // element and an empty list.
            w.SerializeString("hé"); w.SerializeBytesUInt8(new byte[] { 9, 8 }); w.SerializeInt32ListUInt16(new List<int> { 5, -6 });
            w.SerializeInt32ListUInt8(new List<int> { 7 }); w.SerializeInt32ListInt32(new List<int>());
            // Flush pushes buffered bytes into the MemoryStream before it is rewound for reading.
            w.Flush();
            stream.Position = 0;
            var r = new BinaryReader(stream);

            Assert.Equal(200u, r.ReadPackedUInt32()); Assert.Equal(70000u, r.ReadPackedUInt32()); Assert.Equal(ulong.MaxValue, r.ReadPackedUInt64());
            Assert.Equal((1, 2, 3, 4), C(r.ReadColorRGBA())); Assert.Equal((5, 6, 7, 255), C(r.ReadColorRGB()));
            Assert.Equal(new Vector2(1, 2), r.ReadVector2()); Assert.Equal(new Vector3(1, 2, 3), r.ReadVector3()); Assert.Equal(new Vector3Int(-1, 2, 3), r.ReadVector3Int());
            Assert.True(Near(new Vector3(0, 1, 0), r.ReadNormal(), 0.01f)); Assert.True(Near(new Vector3(0.6f, -0.8f, 0), r.ReadNormal32(), 0.01f)); Assert.True(Near(new Vector3(0, 0, -1), r.ReadNormal48(), 0.001f));
            // Unity's Quaternion == compares by dot product within a small epsilon, so this check
            // tolerates rounding.
            Assert.True(Near(new Vector3(90, 180, 0), r.ReadEuler24(), 1.5f)); Assert.True(Near(new Vector3(45, 90, 270), r.ReadEuler32(), 0.5f)); Assert.True(r.ReadQuaternion() == q);
            Assert.Equal((1f, 2f, 3f, 4f), R(r.ReadRect()));
            var readBounds = r.ReadBounds();
            Assert.Equal(bounds.center, readBounds.center); Assert.Equal(bounds.size, readBounds.size);
            Assert.Equal(Vector3.one, r.ReadPose().position);
            var spose = r.ReadSPose(); Assert.Equal(Vector3.one * 2, spose.scale);
            // ReadHalf is called through the extension class because a BinaryReader instance
            // method of that name, where present, would win over the extension.
            Assert.Equal(-0.5f, BinaryStreamExtension.ReadHalf(r), 3); Assert.Equal(0.25f, r.ReadUHalf(), 3); Assert.Equal(0.5f, r.ReadFixed(), 2); Assert.Equal(1f, r.ReadUFixed(), 2);
            Assert.Equal(Kind.C, r.ReadEC<Kind>()); Assert.Equal(Kind.B, r.ReadEH<Kind>());
            r.SerializeString(out string s); Assert.Equal("hé", s);
            r.SerializeBytesUInt8(out byte[] bytes); Assert.Equal(new byte[] { 9, 8 }, bytes);
            // ints starts as 1, 2, 3, so getting exactly 5, -6 shows the list is cleared rather
            // than appended to. The next two reads reuse it.
            var ints = new List<int> { 1, 2, 3 }; r.SerializeInt32ListUInt16(ints); Assert.Equal(new[] { 5, -6 }, ints);
            r.SerializeInt32ListUInt8(ints); Assert.Equal(new[] { 7 }, ints);
            r.SerializeInt32ListInt32(ints); Assert.Empty(ints);
            // Ending exactly at the stream's length shows every reader consumed the bytes its
            // writer produced.
            Assert.Equal(stream.Length, stream.Position);

            // A 255-byte array is rejected by the UInt8 byte writer.
            Assert.Throws<ArgumentOutOfRangeException>(() => w.SerializeBytesUInt8(new byte[255]));
        }

        static (int, int, int, int) C(Color32 c) => (c.r, c.g, c.b, c.a);
        static (float, float, float, float) R(Rect r) => (r.x, r.y, r.width, r.height);
        /// <summary>
        /// Compares each component against one shared tolerance, for the inexact vector encodings.
        /// </summary>
        static bool Near(Vector3 a, Vector3 b, float tolerance) => Mathf.Abs(a.x - b.x) <= tolerance && Mathf.Abs(a.y - b.y) <= tolerance && Mathf.Abs(a.z - b.z) <= tolerance;

        // ---- config and text files ----------------------------------------------------------------------

        [Fact]
        public void Properties_SaveAndLoadKeysValuesAndEscapes()
        {
            var path = TempFile("app.properties");
            var props = new Properties();
            // A Korean value checks that non-ASCII text survives saving and loading.
            props.SetString("name", "Seltevel 한글");
            props.SetInt("count", 3);
            props.SetBool("on", true);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            props.Save(path, "settings");

            // Raw lines exercise the parser: leading spaces before a key, a # comment line, a
            // colon separator and a backslash continuation. In the continuation, "one, " plus the
            // next line with its indent stripped gives "one, two".
            File.AppendAllText(path, "  indented = yes\r\n# comment = no\r\nspaced : v\r\nmulti = one, \\\r\n    two\r\n");
            var loaded = new Properties(path);
            Assert.Equal("Seltevel 한글", loaded.GetString("name"));
            Assert.Equal(3, loaded.GetInt("count"));
            Assert.True(loaded.GetBool("on"));
            Assert.Equal("yes", loaded.GetString("indented"));
            Assert.Equal("v", loaded.GetString("spaced"));
            Assert.Equal("one, two", loaded.GetString("multi"));
            // The # line is a comment and yields no key.
            Assert.False(loaded.Contains("# comment"));

            var xml = TempFile("app.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(xml));
            // The loaded values then round-trip through the XML form.
            loaded.SaveToXML(xml);
            var fromXml = new Properties();
            fromXml.LoadToXML(xml);
            Assert.Equal("Seltevel 한글", fromXml.GetString("name"));
        }

        [Fact]
        public void TextFiles_ReadLinesAndDictionariesWithBlankLines()
        {
            var path = TempFile("table.txt");
            // The dictionary is written as a #numbers header followed by tab-separated key and
            // value lines. Two blank lines and one more entry are then appended by hand.
            SimpleTextParser.WriteFileDictionary(path, new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }, "numbers");
            File.AppendAllText(path, "\r\n\r\nc\t3\r\n");
            // Reading the dictionary skips the header and the blank lines, giving three entries.
            Assert.Equal(new Dictionary<string, int> { ["a"] = 1, ["b"] = 2, ["c"] = 3 }, SimpleTextParser.ReadFileDictionary<string, int>(path));
            var lines = new[] { "#numbers", "a\t1", "b\t2", "", "", "c\t3" };
            // ReadAllLines keeps the header and both blank lines. The async form, driven to
            // completion by Frames.Wait, must match it.
            Assert.Equal(lines, FileHelper.ReadAllLines(path));
            Assert.Equal(lines, Frames.Wait(FileHelper.ReadAllLinesAsync(path)));
            var crOnly = TempFile("cr.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(crOnly));
            // A UTF-8 BOM is followed by lone CR line endings. The BOM must not appear in the text
            // and each CR ends a line, giving x, y and z.
            File.WriteAllBytes(crOnly, new byte[] { 0xEF, 0xBB, 0xBF, (byte)'x', (byte)'\r', (byte)'y', (byte)'\r', (byte)'z' });
            Assert.Equal(new[] { "x", "y", "z" }, FileHelper.ReadAllLines(crOnly, System.Text.Encoding.UTF8));
            Assert.Equal(new[] { "x", "y", "z" }, Frames.Wait(FileHelper.ReadAllLinesAsync(crOnly, System.Text.Encoding.UTF8)));
            // An empty file and an empty byte array both read as an empty string.
            File.WriteAllBytes(crOnly, new byte[0]);
            Assert.Equal("", Frames.Wait(FileHelper.ReadAllTextAsync(crOnly, System.Text.Encoding.UTF8)));
            Assert.Equal("", FileHelper.ReadAllText(new byte[0], System.Text.Encoding.UTF8));
            // A bare file name lands in the working directory, so it is deleted right after.
            var bare = Guid.NewGuid().ToString("N") + ".txt";
            FileHelper.WriteAllText(bare, "x", null, true);
            File.Delete(bare);

            var copyDir = TempFile("copy");
            // The whole folder holding table.txt is copied, and the copy's text must equal the
            // original's.
            FileHelper.CopyToDir(Path.GetDirectoryName(path), copyDir);
            Assert.Equal(File.ReadAllText(path), FileHelper.ReadAllText(Path.Combine(copyDir, "table.txt")));
            // Backslash separators come back as forward slashes: dir\sub\file.txt gives dir/sub.
            Assert.Equal("dir/sub", FileHelper.GetDirectoryName("dir\\sub\\file.txt"));
        }

        // ---- dictionary, delegate and reflection helpers ------------------------------------------------

        class Target
        {
            /// <summary>
            /// Private instance and static members plus one public method give the reflection
            /// helpers something to reach.
            /// </summary>
            int secret = 7;
            static string hidden = "s";
            int Twice(int v) => v * 2;
            public int Sum(int a, int b) => a + b;
        }

        [Fact]
        public void Helpers_ConvertDictionaryValuesInvokeSafelyAndReflect()
        {
            // The stored values are the string 12, a double, the string true and a three-element
            // float list. They must convert to int, float, bool and Vector3.
            var dict = new Dictionary<string, object> { ["i"] = "12", ["f"] = 1.5, ["b"] = "true", ["v"] = new List<float> { 1, 2, 3 } };
            Assert.Equal(12, dict.GetInt("i"));
            Assert.Equal(1.5f, dict.GetFloat("f"));
            Assert.True(dict.GetBool("b"));
            Assert.Equal(new Vector3(1, 2, 3), dict.GetVector3("v"));
            Assert.Equal("x", dict.GetString("missing", "x"));
            var when = new DateTime(2026, 1, 2, 3, 4, 5);
            // A DateTime stored in an object-valued dictionary round-trips. In int or uint
            // dictionaries its stored form does not fit, and OverflowException is thrown.
            dict.SetDateTime("t", when);
            Assert.Equal(when, dict.GetDateTime("t"));
            Assert.Throws<OverflowException>(() => new Dictionary<string, int>().SetDateTime("t", when));
            Assert.Throws<OverflowException>(() => new Dictionary<string, uint>().SetDateTime("t", when));
            // Unparseable text makes conversion to both int and an enum report failure instead of
            // throwing.
            Assert.False(ValueConvert.TryConvert("x", typeof(string), typeof(int), out _));
            Assert.False(ValueConvert.TryConvert("x", typeof(string), typeof(Kind), out _));
            var counts = new Dictionary<string, int>();
            // OpAdd accumulates per key: 2 then 3 gives 5.
            counts.OpAdd("a", 2); counts.OpAdd("a", 3);
            Assert.Equal(5, counts["a"]);
            Assert.False(counts.AddIfNot("a", 9));
            // Get on a missing key returns the value type's default, 0.
            Assert.Equal(0, new Dictionary<string, int>().Get("none"));

            Func<int, int> none = null;
            // A null delegate yields the fallback 4. A set delegate is invoked instead, so 1 + 1
            // gives 2.
            Assert.Equal(4, none.TryInvoke(1, 4));
            Func<int, int> inc = v => v + 1;
            Assert.Equal(2, inc.TryInvoke(1, 4));

            var target = new Target();
            // The P-suffixed helpers reach private members. The private field is read, overwritten
            // with 9 and read again, and the private method doubles 4 to 8.
            Assert.Equal(7, ReflectionHelper.GetFieldP<int>(target, "secret"));
            Assert.True(ReflectionHelper.SetFieldP(target, "secret", 9));
            Assert.Equal(9, ReflectionHelper.GetFieldP<int>(target, "secret"));
            Assert.True(ReflectionHelper.GetCallP(target, "Twice", out int twice, 4));
            Assert.Equal(8, twice);
            Assert.True(ReflectionHelper.GetCall(target, "Sum", out int sum, 2, 3));
            Assert.Equal(5, sum);
            // The S-suffixed form reads the private static field through the type alone.
            Assert.True(ReflectionHelper.TryGetFieldS<Target>("hidden", out var hidden));
            Assert.Equal("s", hidden);
            // Calling a method that does not exist returns false instead of throwing.
            Assert.False(ReflectionHelper.Call(target, "Missing"));
            Assert.True(ReflectionHelper.InstanceOf(typeof(MonoBehaviour), typeof(UnityEngine.Object)));
        }

        // ---- coroutine timing helpers through the frame loop --------------------------------------------

        class Runner : MonoBehaviour { }

        [Fact]
        public void TimingHelpers_WaitThrottleAndSpreadInstantiation()
        {
            // Runner only hosts the coroutines; frames are driven by EngineHost.
            var go = new GameObject("runner", typeof(Runner));
            var runner = go.GetComponent<Runner>();
            try
            {
                var log = new List<string>();
                // Logs one line per stage, seven in all. The stages are a scaled wait, a real-time
                // wait, three frames, a conditional wait and three instantiations.
                IEnumerator Routine()
                {
                    float start = Time.time;
                    yield return Waits.Wait(0.5f);
                    log.Add($"wait {Time.time - start >= 0.5f}");
                    start = Time.realtimeSinceStartup;
                    yield return Waits.Realtime(0.25f);
                    log.Add($"realtime {Time.realtimeSinceStartup - start >= 0.25f}");
                    int frame = Time.frameCount;
                    yield return Waits.Frame(3);
                    log.Add($"frames {Time.frameCount - frame}");
                    bool ready = false;
                    runner.StartCoroutine(SetLater(() => ready = true));
                    // A second coroutine sets the flag after 0.3 seconds of scaled time; the test
                    // only checks that this wait finishes.
                    yield return new WaitForSecondsConditional(0.1f, () => ready);
                    log.Add("conditional");
                    // Makes three copies of the runner object, calling back once for each. Each
                    // clone carries Unity's (Clone) name suffix.
                    yield return InstantiateHelper.Instantiate(go, 3, o => log.Add("made " + o.name));
                }
                IEnumerator SetLater(Action set) { yield return Waits.Wait(0.3f); set(); }
                runner.StartCoroutine(Routine());
                Assert.True(EngineHost.RunUntil(() => log.Count == 7, 200));
                Assert.Equal(new[] { "wait True", "realtime True", "frames 3", "conditional", "made runner(Clone)", "made runner(Clone)", "made runner(Clone)" }, log);

                var waited = new List<float>();
                // Each real-time wait is measured from its own start. The second begins ten frames
                // later, yet both must last between 0.5 and 0.6 seconds.
                IEnumerator Realtime() { float start = Time.realtimeSinceStartup; yield return Waits.Realtime(0.5f); waited.Add(Time.realtimeSinceStartup - start); }
                runner.StartCoroutine(Realtime());
                EngineHost.Frames(10);
                runner.StartCoroutine(Realtime());
                Assert.True(EngineHost.RunUntil(() => waited.Count == 2, 200));
                Assert.All(waited, w => Assert.InRange(w, 0.5f, 0.6f));

                // After Clear, the first Wait1s on a key returns false. After 61 frames, which the
                // test expects to pass one second, it returns true once, then false on the
                // immediate repeat.
                UpdateTimer.Clear();
                Assert.False(UpdateTimer.Wait1s("tick"));
                EngineHost.RunUntil(() => false, 61);
                Assert.True(UpdateTimer.Wait1s("tick"));
                Assert.False(UpdateTimer.Wait1s("tick"));
            }
            finally
            {
                // Clones are found among the scene roots by name and destroyed along with the
                // runner. A frame is then run so the destruction takes effect.
                foreach (var clone in EngineHost.Roots().Where(o => o.name == "runner(Clone)")) UnityEngine.Object.Destroy(clone);
                UnityEngine.Object.Destroy(go);
                EngineHost.Frame();
            }
        }

        // ---- application lifecycle ----------------------------------------------------------------------

        [Fact]
        public void ApplicationCallback_RaisesPauseFocusAndQuit()
        {
            var events = new List<string>();
            Action<bool> pause = p => events.Add("pause " + p);
            Action<bool> focus = f => events.Add("focus " + f);
            // Reads IsPlaying inside the quit callback, which the test expects to be false by
            // then.
            Action quit = () => events.Add("quit " + UnityApplicationCallback.IsPlaying);
            UnityApplicationCallback.onApplicationPause += pause;
            UnityApplicationCallback.onApplicationFocus += focus;
            UnityApplicationCallback.onApplicationQuit += quit;
            try
            {
                Assert.True(UnityApplicationCallback.IsPlaying);
                EngineHost.Pause(true);
                EngineHost.Focus(false);
                // Pause, focus loss and quit are raised in the order the expected event list
                // records them.
                EngineHost.Quit();
            }
            finally
            {
                UnityApplicationCallback.onApplicationPause -= pause;
                UnityApplicationCallback.onApplicationFocus -= focus;
                UnityApplicationCallback.onApplicationQuit -= quit;
                // After a 1.1 second pause the engine is booted again for the tests that follow.
                // The final IsPlaying check confirms it is live.
                Thread.Sleep(1100);
                EngineFixture.Boot();
            }
            Assert.Equal(new[] { "pause True", "focus False", "quit False" }, events);
            Assert.True(UnityApplicationCallback.IsPlaying);
        }

        [Fact]
        public void DontDestroyOnLoad_DetachesTheObjectAndKeepsIt()
        {
            var parent = new GameObject("parent");
            var child = new GameObject("child");
            child.transform.SetParent(parent.transform);
            child.transform.position = new Vector3(1, 2, 3);
            parent.transform.position = new Vector3(5, 0, 0);
            // The child was placed at (1, 2, 3) under a parent at the origin, so moving the parent
            // to x 5 put it at (6, 2, 3). Adding the component detaches it at that world position
            // and marks it DontDestroyOnLoad.
            child.AddComponent<DontDestroyOnLoad>();
            Assert.Null(child.transform.parent);
            Assert.Equal(new Vector3(6, 2, 3), child.transform.position);
            Assert.True(EngineHost.IsDontDestroyOnLoad(child));
            UnityEngine.Object.Destroy(parent);
            UnityEngine.Object.Destroy(child);
            EngineHost.Frame();
        }
    }
}
