/*
 * Invokes inspector-set UnityEvents on start, enable and disable, optionally delaying the start
 * and enable events through a coroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

namespace AlvoVel
{
    public class ActiveEvent : SMonoBehaviour
    {
        public float onStartDelay;
        public UnityEvent onStart;

        public float onEnableDelay;
        public UnityEvent onEnable;

        public UnityEvent onDisable;

        private void OnEnable()
        {
            // Any nonzero delay, negative included, takes the coroutine; if the GameObject is
            // deactivated first, Unity stops the coroutine and the event never fires.
            if (onEnableDelay != 0)
            {
                StartCoroutine(DelayCall(onEnableDelay, onEnable));
            }
            else
            {
                onEnable.Invoke();
            }
        }

        private void OnDisable()
        {
            onDisable.Invoke();
        }

        private void Start()
        {
            if (onStartDelay != 0)
            {
                StartCoroutine(DelayCall(onStartDelay, onStart));
            }
            else
            {
                onStart.Invoke();
            }
        }

        private IEnumerator DelayCall(float delay, UnityEvent e)
        {
            yield return Waits.Wait(delay);
            e.Invoke();
        }
    }
}
