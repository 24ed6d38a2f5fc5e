// Stand-in for uGUI's layout pieces: layout controllers, driven properties and text measuring (a plain metric: no font is rasterised).
using System;

namespace UnityEngine
{
    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        SizeDeltaX = 4096,
        SizeDeltaY = 8192
    }

    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    public struct TextGenerationSettings
    {
        public int fontSize;
        public Vector2 generationExtents;
    }

    /// <summary>Measures text as if each character were half the font size wide and each line 1.2 times as high.</summary>
    public class TextGenerator
    {
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float widest = 0f;
            foreach (var line in (str ?? "").Split('\n')) widest = Mathf.Max(widest, line.Length * settings.fontSize * 0.5f);
            return widest;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            float perLine = settings.generationExtents.x > 0f ? Mathf.Max(1f, Mathf.FloorToInt(settings.generationExtents.x / (settings.fontSize * 0.5f))) : float.MaxValue;
            int lines = 0;
            foreach (var line in (str ?? "").Split('\n')) lines += Mathf.Max(1, Mathf.CeilToInt(line.Length / perLine));
            return lines * settings.fontSize * 1.2f;
        }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    /// <summary>Lays out its children (the stand-in places nothing).</summary>
    public abstract class LayoutGroup : EventSystems.UIBehaviour
    {
    }

    public class VerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : LayoutGroup { }

}
