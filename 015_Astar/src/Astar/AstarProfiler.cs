using System.Diagnostics;
using UnityEngine;

namespace AlvoVel.Astar
{
    /// <summary>
    /// Astar 전용 프로파일러입니다.
    /// </summary>
    public static class AstarProfiler
    {
        static Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Nesting depth, so only the outermost Begin/End pair starts and stops the stopwatch.
        /// </summary>
        static int call = 0; // 여러 번 호출하는 오류 방지

        /// <summary>
        /// 측정을 시작합니다.
        /// </summary>
        /// <param name="reset"></param>
        public static void Begin(bool reset = false)
        {
            // reset clears a depth left over from unbalanced calls before counting starts again.
            if (reset)
                call = 0;
            if (call++ == 0)
            {
                stopwatch.Start();
            }
        }
        /// <summary>
        /// 측정을 수동으로 정지합니다.
        /// </summary>
        public static void End()
        {
            if (--call == 0)
            {
                stopwatch.Stop();
            }
        }
        /// <summary>
        /// 측정을 수동으로 정지하며, (재시작하려면 Begin 을 호출해야 합니다.)
        /// 측정 시간을 초 단위로 반환후 측정한 초를 초기화합니다.
        /// </summary>
        /// <returns></returns>
        public static double GetAndClear()
        {
            // Stops and zeroes regardless of depth; timing resumes only after Begin is called
            // again.
            double sec = stopwatch.Elapsed.TotalSeconds;
            stopwatch.Stop();
            stopwatch.Reset();
            call = 0;
            return sec;
        }
    }

}
