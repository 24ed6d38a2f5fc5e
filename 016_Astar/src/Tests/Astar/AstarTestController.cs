/*
 * Shows an on-screen readout of rates derived from the A* profiler, the frame delta and the
 * managed heap size, and periodically logs averaged profiler and frame rates. Each OnGUI call
 * drains the profiler's accumulated value and feeds it to two averages: a 60-sample one for
 * display and a 600-sample one for logging. When the long one fills, both long buffers are cleared
 * so that each log line covers a fresh window.
 */
using AlvoVel;
using AlvoVel.Astar;
using System.Collections;
using UnityEngine;

public class AstarTestController : MonoBehaviour
{

    AverageCalcDouble av = new AverageCalcDouble(60);
    AverageCalcDouble avProfile = new AverageCalcDouble(600);
    AverageCalcDouble fpsProfile = new AverageCalcDouble(600);

    private GUIStyle style;

    private void Awake()
    {
        Screen.sleepTimeout = 0;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 100;
    }

    IEnumerator Start()
    {
        yield return Waits.Wait(10f);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
        }
    }

    private void OnGUI()
    {
        var size = Screen.width / 40;
        if (style == null || style.fontSize != size)
        {
            style = new UnityEngine.GUIStyle(GUI.skin.label);
            style.fontSize = size;
        }

        var profile = AstarProfiler.GetAndClear();
        av.Push(profile);
        avProfile.Push(profile);
        fpsProfile.Push(Time.deltaTime);

        GUI.Label(new Rect(25f, 25f, Screen.width - 50, size * 1.5f), string.Format("{0:f1}fps", 1d / av.Average()), style);
        GUI.Label(new Rect(25f, 25f + size * 1.5f, Screen.width - 50, size * 1.5f), string.Format("{0:f1}fps delta", 1f / Time.deltaTime), style);
        // Integer division of the byte count by 1000000 truncates, so the label shows whole
        // decimal megabytes.
        GUI.Label(new Rect(25f, 25f + size * 3f, Screen.width - 50, size * 1.5f), string.Format("{0:f1}MB", System.GC.GetTotalMemory(false) / 1000000), style);

        if (avProfile.IsFull)
        {
            Debug.Log(string.Format("[AstarProfile]/{0:f0}/{1:f4}/{2:f4}", Time.time, 1d / avProfile.Average(), 1d / fpsProfile.Average()));
            avProfile.Clear();
            fpsProfile.Clear();
        }
    }
}
