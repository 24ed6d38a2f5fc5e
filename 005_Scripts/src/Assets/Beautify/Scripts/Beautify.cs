using UnityEngine;
using UnityEngine.Experimental.Rendering;
#if UNITY_5_5_OR_NEWER
using UnityEngine.Profiling;
#endif

namespace BeautifyEffect
{
    public enum BEAUTIFY_PRESET
    {
        Soft = 10,
        Medium = 20,
        Strong = 30,
        Exaggerated = 40,
        Custom = 999
    }

    public enum BEAUTIFY_QUALITY
    {
        BestQuality = 0,
        BestPerformance = 1,
        Basic = 2
    }

    public enum BEAUTIFY_TMO
    {
        Linear = 0,
        ACES = 10
    }

    public enum BEAUTIFY_PRERENDER_EVENT
    {
        OnPreCull = 0,
        OnPreRender = 1
    }

    public enum BEAUTIFY_OUTLINE_STAGE
    {
        BeforeBloom = 0,
        AfterBloom = 10
    }

    public enum BEAUTIFY_BLINK_STYLE
    {
        Cutscene = 0,
        Human = 1
    }




    public delegate float OnBeforeFocusEvent (float currentFocusDistance);

}
