/*
 * Turns one typed line into simulated user input through EngineHost: taps, screen touches, typing,
 * drags, finger events, key presses, a shake, frame waits and quit. Run returns a usage or failure
 * message, or null when the command was done. Find resolves a name or "#id" to an object for tap,
 * type, drag and finger down. "wait" moves the caller's waitUntil frame forward, so the caller's
 * loop holds the next command until then.
 */
using System.Linq;
using ElementManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel.Player
{
    /// <summary>The typed input: finds the object a command names and acts on it as the user would.</summary>
    public static class Commands
    {
        /// <summary>Runs one command line; returns what to tell the user, or null.</summary>
        public static string Run(string line, ref int waitUntil)
        {
            // The limit of three keeps the rest of the line whole: "type box hello world" gives
            // ["type", "box", "hello world"], so the typed text and the coordinate pairs stay in
            // parts[2].
            var parts = line.Trim().Split(new[] { ' ' }, 3, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            switch (parts[0])
            {
                case "tap":
                    if (parts.Length < 2) return "tap <name|#id>";
                    var tapped = Find(parts[1]);
                    // A missing object and an object that refuses the tap get separate messages.
                    return tapped == null ? $"no active '{parts[1]}'" : EngineHost.Tap(tapped) ? null : $"'{parts[1]}' takes no tap";
                case "touch":
                    // touch splits the line again because its points can run past three parts. A
                    // number that does not parse becomes NaN, which the check below rejects.
                    // "touch 10 20 30 40" gives the points (10,20) and (30,40).
                    var numbers = line.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(n => float.TryParse(n, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : float.NaN).ToArray();
                    // Fewer than two numbers, an odd count or any NaN returns the usage text.
                    if (numbers.Length < 2 || numbers.Length % 2 != 0 || numbers.Any(float.IsNaN)) return "touch <x> <y> [<x> <y>…] (a tap, or a drag through the points)";
                    var points = Enumerable.Range(0, numbers.Length / 2).Select(i => new Vector2(numbers[2 * i], numbers[2 * i + 1])).ToArray();
                    return EngineHost.Touch(points) ? null : "nothing there takes a touch";
                case "type":
                    if (parts.Length < 2) return "type <name|#id> <text>";
                    var field = Find(parts[1])?.GetComponentInChildren<InputField>();
                    if (field == null) return $"no field '{parts[1]}'";
                    // With no text the field is emptied. onEndEdit is invoked by hand so its
                    // listeners run as if the user had finished editing.
                    field.text = parts.Length > 2 ? parts[2] : "";
                    field.onEndEdit.Invoke(field.text);
                    return null;
                case "drag":
                    // "drag list 0 -200" gives delta ["0", "-200"].
                    var delta = parts.Length > 2 ? parts[2].Split(' ') : new string[0];
                    if (delta.Length < 2 || !float.TryParse(delta[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var dx) || !float.TryParse(delta[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var dy)) return "drag <name|#id> <dx> <dy>";
                    var dragged = Find(parts[1]);
                    return dragged == null ? $"no active '{parts[1]}'" : EngineHost.Drag(dragged, new Vector2(dx, dy)) ? null : $"'{parts[1]}' takes no drag";
                case "finger":
                    var at = parts.Length > 2 ? parts[2].Split(' ') : new string[0];
                    // at is only indexed after parts.Length >= 3, and a split always gives at
                    // least one element, so at[0] exists.
                    if (parts.Length < 3 || !int.TryParse(parts[1], out var finger)) return "finger <n> <name|#id> <x> <y> (down or move) | finger <n> up";
                    // "up" releases the finger. Otherwise a finger already listed in Input.fingers
                    // moves, and a new finger goes down on the object named by at[0].
                    if (at[0] == "up") EngineHost.FingerUp(finger);
                    else if (at.Length < 3 || !float.TryParse(at[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var fx) || !float.TryParse(at[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var fy)) return "finger <n> <name|#id> <x> <y>";
                    else if (Input.fingers.Any(f => f.Key == finger)) EngineHost.FingerMove(finger, new Vector2(fx, fy));
                    else EngineHost.FingerDown(Find(at[0]), finger, new Vector2(fx, fy));
                    return null;
                case "key":
                    // Key names match without regard to case, so "key escape" works.
                    if (parts.Length < 2 || !System.Enum.TryParse<KeyCode>(parts[1], true, out var key)) return "key <Escape|Return|…>";
                    EngineHost.PressKey(key);
                    return null;
                case "shake":
                    EngineHost.Shake(new Vector3(4f, 4f, 0f));
                    return null;
                case "wait":
                    // With no count, or one that does not parse, one frame passes: at frame 100,
                    // "wait 5" sets waitUntil to 105.
                    waitUntil = Time.frameCount + (parts.Length > 1 && int.TryParse(parts[1], out var frames) ? frames : 1);
                    return null;
                case "quit":
                    Application.Quit();
                    return null;
                default:
                    return "commands: tap, touch, type, drag, finger, key, shake, wait, quit";
            }
        }

        /// <summary>An active element by "#id", else an active object by name.</summary>
        public static GameObject Find(string name)
        {
            // GetComponentsInChildren without true skips inactive objects, so only active ones can
            // match. The first match in tree order wins.
            var all = EngineHost.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);
            return name.StartsWith("#")
                ? all.FirstOrDefault(go => go.GetComponent<Element>()?.Id == name.Substring(1))
                : all.FirstOrDefault(go => go.name == name);
        }
    }
}
