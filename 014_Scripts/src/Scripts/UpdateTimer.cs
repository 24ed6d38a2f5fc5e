/*
 * Keeps one UpdateTimeChecker per name in a static dictionary, creating it on first use. Clear
 * drops them all, so the next call starts fresh timers.
 */
using System.Collections.Generic;
using AlvoVel;

public static class UpdateTimer
{
    static Dictionary<string, UpdateTimeChecker> dict = new Dictionary<string, UpdateTimeChecker>();

    public static bool Wait1s(string name) => Update(name, 1.0f);

    public static bool Update(string name, float interval)
    {
        // 내부 세팅이 없으면 자동으로 생성
        if (!dict.TryGetValue(name, out var timer))
            dict[name] = timer = new UpdateTimeChecker(interval, false);
        // Every call overwrites the interval, so the latest value passed for a name applies.
        timer.IntervalDuration = interval;
        return timer.Can;
    }

    public static void Clear()
    {
        dict.Clear();
    }
}
