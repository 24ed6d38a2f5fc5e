using System.Collections;
using UnityEngine;
using System;

public class InstantiateHelper
{
    // https://docs.unity3d.com/ko/517/ScriptReference/WaitForEndOfFrame.html
    // IntelX86에서는 최대 7ms단일 코어 기계에서 조각 생성을 방지하는 프레임 예산 시간을 초과하지 않는 코드를 보장합니다.
    public const float SKIP_INSTANTIATE_TIME = 7f;
    /// <summary>
    /// Creates count copies and yields a frame whenever more than 7 ms of wall-clock time has
    /// passed since the last yield. This spreads large batches over several frames.
    /// </summary>
    public static IEnumerator Instantiate(UnityEngine.Object obj, int count, Action<UnityEngine.Object> onCreate)
    {
        var dt = DateTime.Now;
        for (int i = 0; i < count; i++)
        {
            var o = UnityEngine.Object.Instantiate(obj);
            // Called with each copy right after it is created, before any yield.
            onCreate?.Invoke(o);
            // 해당 시간제어
            if ((DateTime.Now - dt).TotalMilliseconds > SKIP_INSTANTIATE_TIME)
            {
                yield return null;
                dt = DateTime.Now;
            }
        }
    }
}
