/*
 * Supplies reusable yield instructions for Unity coroutines. The static constructor fills a cache
 * of WaitForSeconds objects in 0.01 s steps up to 10 s, which the scaled lookups share. Realtime
 * waits are rounded to the same steps. The enumerators wait by looping, by counting frames or by
 * unscaled time. WaitForSecondsConditional keeps its own end time and condition.
 */
using System.Collections;
using UnityEngine;

public class WaitForSecondsConditional : CustomYieldInstruction
{
    float m_endTime;
    System.Func<bool> m_condition;

    public WaitForSecondsConditional(float duration, System.Func<bool> condition)
    {
        m_endTime = Time.time + duration;
        m_condition = condition;
    }

    public override bool keepWaiting
    {
        // Waiting ends only when the condition is true and the duration has passed. The condition
        // is evaluated on every check, before the time test.
        get { return !m_condition() || Time.time <= m_endTime; }
    }
}

public class Waits
{
    public static WaitForEndOfFrame EndOfFrame;
    public static WaitForFixedUpdate FixedUpdate;
    static WaitForSeconds[] waitForSeconds;

    static Waits()
    {
        EndOfFrame = new WaitForEndOfFrame();
        FixedUpdate = new WaitForFixedUpdate();
        // Index i holds a wait of i * 0.01 s, so 1001 slots cover 0.01 to 10.00 s. Slot 0 stays
        // null, and the lookups below never return it.
        waitForSeconds = new WaitForSeconds[1001];
        for (int i = 1; i < waitForSeconds.Length; i++)
        {
            waitForSeconds[i] = new WaitForSeconds(i * 0.01f);
        }
    }

    public static WaitForSeconds WaitOrNull(float time)
    {
        // Truncates to whole hundredths: 0.255 gives index 25 and the cached 0.25 s wait. Below
        // 0.01 s the result is null, which a coroutine yields as a one-frame wait.
        int index = (int)(time * 100);
        if (index < 1)
            return null;
        else if (index < waitForSeconds.Length)
        {
            return waitForSeconds[index];
        }
        else
        {
            return new WaitForSeconds(time);
        }
    }

    public static WaitForSeconds Wait(float time)
    {
        int index = (int)(time * 100);
        if (index < 1)
            return waitForSeconds[1];
        else if (index < waitForSeconds.Length)
        {
            return waitForSeconds[index];
        }
        else
        {
            return new WaitForSeconds(time);
        }
    }

    public static WaitForSeconds Wait(int time)
    {
        // Whole seconds map to index time * 100, so only 1 to 10 hit the cache. 0 or a negative
        // value gives the 0.01 s wait, and 11 builds a new instance.
        int index = time * 100;
        if (index < 1)
            return waitForSeconds[1];
        else if (index < waitForSeconds.Length)
        {
            return waitForSeconds[index];
        }
        else
        {
            return new WaitForSeconds(time);
        }
    }



    public static WaitForSecondsRealtime RealtimeOrNull(float time)
    {
        int index = (int)(time * 100);
        if (index < 1)
            return null;
        else if (index < waitForSeconds.Length)
        {
            // Each call allocates a new instance. Below 10 s the duration is still truncated to
            // hundredths.
            return new WaitForSecondsRealtime(index * 0.01f);
        }
        else
        {
            return new WaitForSecondsRealtime(time);
        }
    }

    public static WaitForSecondsRealtime Realtime(float time)
    {
        int index = (int)(time * 100);
        if (index < 1)
            return new WaitForSecondsRealtime(0.01f);
        else if (index < waitForSeconds.Length)
        {
            return new WaitForSecondsRealtime(index * 0.01f);
        }
        else
        {
            return new WaitForSecondsRealtime(time);
        }
    }


    public static WaitForSecondsRealtime Realtime(int time)
    {
        int index = time * 100;
        if (index < 1)
            return new WaitForSecondsRealtime(0.01f);
        else if (index < waitForSeconds.Length)
        {
            return new WaitForSecondsRealtime(index * 0.01f);
        }
        else
        {
            return new WaitForSecondsRealtime(time);
        }
    }

    public static IEnumerator WaitLoop(float time)
    {
        if (time < 0.2f)
        {
            yield return Wait(time);
        }
        else
        {
            var wait = Wait(0.1f);
            // Splits the time into 0.1 s waits and drops the remainder, so 0.25 gives two waits,
            // about 0.2 s in total.
            for (int i = 0, len = (int)(time / 0.1f); i < len; i++)
                yield return wait;
        }
    }

    public static IEnumerator Frame(int count)
    {
        // A count of 0 or less still waits one frame.
        for (int i = 0, len = Mathf.Max(count, 1); i < len; i++)
            yield return null;
    }

    public static IEnumerator UnscaledWait(float time)
    {
        // Polls each frame against Time.unscaledTime, so Time.timeScale neither stretches nor
        // pauses the wait.
        float end = Time.unscaledTime + time;
        while (Time.unscaledTime < end) yield return null;
    }
}
