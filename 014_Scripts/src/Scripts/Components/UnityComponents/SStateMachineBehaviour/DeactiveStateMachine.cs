/*
 * Deactivates the Animator's GameObject when this state or state machine is exited, or once the
 * state has played past one full length.
 */
using UnityEngine;

namespace AlvoVel
{
    public class DeactiveStateMachine : StateMachineBehaviour
    {
        public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
            animator.gameObject.SetActive(false);
        }
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.gameObject.SetActive(false);
        }
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            // normalizedTime counts whole passes, so above 1 means at least one full pass has
            // played.
            if (animatorStateInfo.normalizedTime > 1)
            {
                animator.gameObject.SetActive(false);
            }
        }
    }
}
