/*
 * Fades a UI object in and out with alpha tweens, activating it before showing and deactivating it
 * after hiding. Enabling pushes it onto the back stack, so Escape hides it, and disabling pops it.
 * Optional condition components on conditionObjs can stop either direction.
 */
using UnityEngine;
using AlvoVel;

namespace Seltevel
{
    public interface IBackElement
    {
        void OnBack();
    }

    public interface ITransitionCondition
    {
        bool CanTransition(bool isShow);
    }

    public class UITransition : SMonoBehaviour, IBackElement
    {
        public float duration = 0.4f;
        public bool useBackStack = true;
        public GameObject[] conditionObjs;

        ITransitionCondition[] conditions;

        bool isProc = false;
        public bool IsProcess => isProc || tck.IsPlaying;

        void Awake()
		{
			STween.alpha (gameObject, 0f, 0f);
            // When Show activates this object for the first time, Awake runs inside SetActive
            // while isProc is true, so it must not deactivate itself here.
            if(!isProc) gameObject.SetActive (false);
            if (conditionObjs != null && conditionObjs.Length > 0)
            {
                using (var lc = PList.Take<ITransitionCondition>())
                using (var lt = PList.Take<ITransitionCondition>())
                {
                    foreach (var go in conditionObjs)
                    {
                        // GetComponents refills lt for each object, and the components found are
                        // appended to lc.
                        go.GetComponents(lt);
                        if (lt.Count > 0)
                        {
                            lc.AddRange(lt);
                        }
                    }
                    conditions = lc.ToArray();
                }
            }
        }
        void OnEnable()
        {
            if (useBackStack) BackStack.Push(this);
        }
        void OnDisable()
		{
			if (useBackStack) BackStack.Pop (this);
		}

        STweenCK tck;
        public void Show()
        {
            if (conditions != null)
            {
                foreach (var x in conditions) if (!x.CanTransition(true)) return;
            }
            isProc = true;
            gameObject.SetActive (true);
			tck.Stop(true);
            tck = STween.alpha(gameObject, 1f, duration);
            // isProc only covers the activation step; the running fade is reported through
            // IsProcess via tck.
            isProc = false;
        }
        public void Hide()
        {
            if (conditions != null)
            {
                foreach (var x in conditions) if (!x.CanTransition(false)) return;
            }
            if (duration > 0f)
            {
                // isProc stays true until the fade ends, so OnBack ignores repeated back presses
                // while hiding; deactivating on completion also pops this from the back stack.
                isProc = true;
                tck.Stop(true);
                tck = STween.alpha(gameObject, 0f, duration).SetOnComplete(() => {
                    isProc = false;
                    gameObject.SetActive(false);
                });
            }
            else
            {
                HideDirect();
            }
        }
        public void HideDirect()
        {
			STween.alpha(gameObject, 0f, 0f);
            gameObject.SetActive(false);
			tck.Stop(true);
        }
        public void OnBack()
        {
            if (!isProc)
            {
                Hide();
            }
        }
    }
}
