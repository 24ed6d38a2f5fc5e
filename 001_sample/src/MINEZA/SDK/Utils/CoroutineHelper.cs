/*
 * Runs Unity coroutines on the MonoBehaviour held in CoroutineHelperMonoBehaviour.main, so static
 * code can start and stop them. StartCoroutine wraps the returned Coroutine in a handle.
 * StopCoroutine flags that handle as aborted and stops it.
 */
using System.Collections;
using UnityEngine;

namespace MINEZA.Utils
{
    public class CoroutineAsyncOperator
    {
        internal Coroutine coroutine { get; set; }
        internal bool IsAbort      { get; set; }
    }

    public class CoroutineHelper
    {
        public static object Delay(float delay)
        {
            return new WaitForSeconds(delay);
        }

        public static CoroutineAsyncOperator StartCoroutine(IEnumerator routine)
        {
            var op = new CoroutineAsyncOperator();
            op.coroutine = CoroutineHelperMonoBehaviour.main.StartCoroutine(routine);
            return op;
        }

        public static void StopCoroutine(CoroutineAsyncOperator routine)
        {
            // A null handle is ignored.
            if(routine != null)
            {
                routine.IsAbort = true;
                CoroutineHelperMonoBehaviour.main.StopCoroutine(routine.coroutine);
            }
        }
    }
}
