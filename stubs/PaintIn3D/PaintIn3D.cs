// Stand-in for the Paint in 3D asset (third party, not served): a screen stroke over a paintable renderer paints the sphere's colour into its texture, and each stroke is a state that undo and redo step through.
using System.Collections.Generic;
using UnityEngine;

namespace PaintIn3D
{
    /// <summary>A texture that strokes paint into, with its states for undo and redo.</summary>
    public class P3dPaintableTexture : MonoBehaviour
    {
        internal static readonly List<P3dPaintableTexture> s_All = new List<P3dPaintableTexture>();
        internal readonly Stack<Color[]> undo = new Stack<Color[]>();
        internal readonly Stack<Color[]> redo = new Stack<Color[]>();

        public Texture2D Texture;

        void OnEnable() => s_All.Add(this);
        void OnDisable() => s_All.Remove(this);

        /// <summary>Paints a disc of the colour around the point of the renderer's box it hit (x and y across the box give the texel).</summary>
        internal void Paint(Vector3 point, float radius, Color color)
        {
            var b = GetComponent<Collider>().bounds;
            int cx = Mathf.RoundToInt((point.x - b.min.x) / Mathf.Max(b.size.x, 1e-6f) * (Texture.width - 1));
            int cy = Mathf.RoundToInt((point.y - b.min.y) / Mathf.Max(b.size.y, 1e-6f) * (Texture.height - 1));
            int r = Mathf.Max(0, Mathf.RoundToInt(radius / Mathf.Max(b.size.x, 1e-6f) * Texture.width));
            for (int y = cy - r; y <= cy + r; y++)
                for (int x = cx - r; x <= cx + r; x++)
                    if (x >= 0 && y >= 0 && x < Texture.width && y < Texture.height && (x - cx) * (x - cx) + (y - cy) * (y - cy) <= r * r)
                        Texture.SetPixel(x, y, color);
            Texture.Apply();
        }
    }

    /// <summary>The brush: a sphere of a colour and radius.</summary>
    public class P3dPaintSphere : MonoBehaviour
    {
        public Color Color = Color.white;
        public float Radius = 0.05f;
    }

    /// <summary>The fingers down this frame.</summary>
    public class P3dInputManager
    {
        public class Finger
        {
            public int Index;
            public Vector2 ScreenPosition;
        }

        public readonly List<Finger> Fingers = new List<Finger>();

        internal void Update()
        {
            Fingers.Clear();
            foreach (var f in Input.fingers) Fingers.Add(new Finger { Index = f.Key, ScreenPosition = f.Value });
        }
    }

    /// <summary>Paints with the sphere beside it where the fingers' rays from the camera hit a paintable; a stroke begins when a finger goes down.</summary>
    public class P3dHitScreen : MonoBehaviour
    {
        public Camera Camera;
        public P3dInputManager inputManager = new P3dInputManager();
        readonly HashSet<int> m_Down = new HashSet<int>();

        void Update()
        {
            inputManager.Update();
            var sphere = GetComponent<P3dPaintSphere>();
            var down = new HashSet<int>();
            foreach (var finger in inputManager.Fingers)
            {
                down.Add(finger.Index);
                if (!m_Down.Contains(finger.Index)) P3dStateManager.StoreAllStates();
                if (Camera != null && sphere != null && Physics.Raycast(Camera.ScreenPointToRay(finger.ScreenPosition), out var hit, float.PositiveInfinity, ~0))
                    hit.collider.GetComponent<P3dPaintableTexture>()?.Paint(hit.point, sphere.Radius, sphere.Color);
            }
            m_Down.Clear();
            m_Down.UnionWith(down);
        }
    }

    /// <summary>Undo and redo over every paintable texture's states.</summary>
    public static class P3dStateManager
    {
        public static bool CanUndo => P3dPaintableTexture.s_All.Exists(t => t.undo.Count > 0);
        public static bool CanRedo => P3dPaintableTexture.s_All.Exists(t => t.redo.Count > 0);

        internal static void StoreAllStates()
        {
            foreach (var t in P3dPaintableTexture.s_All)
            {
                t.undo.Push(t.Texture.GetPixels());
                t.redo.Clear();
            }
        }

        public static void UndoAll() => Step(t => t.undo, t => t.redo);
        public static void RedoAll() => Step(t => t.redo, t => t.undo);

        static void Step(System.Func<P3dPaintableTexture, Stack<Color[]>> from, System.Func<P3dPaintableTexture, Stack<Color[]>> to)
        {
            foreach (var t in P3dPaintableTexture.s_All)
            {
                if (from(t).Count == 0) continue;
                to(t).Push(t.Texture.GetPixels());
                t.Texture.SetPixels(from(t).Pop());
                t.Texture.Apply();
            }
        }
    }
}
