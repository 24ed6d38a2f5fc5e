// Stand-in for UnityEngine.QualitySettings: the settings are kept; frames are not synced to a display.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
