/*
 * Turns the Animator off on the same three triggers: state machine exit, state exit, or passing
 * one full length, and also deactivates its GameObject when withGameObject is set.
 */
using UnityEngine;

namespace AlvoVel
{
    public class DisableAnimatorStateMachine : StateMachineBehaviour
    {
        public bool withGameObject = true;
        
        public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
            Deactive(animator);
        }
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            Deactive(animator);
        }
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            if (animatorStateInfo.normalizedTime > 1)
            {
                Deactive(animator);
            }
        }

        /// <summary>
        /// The Animator is disabled even when withGameObject is false and the object stays active.
        /// </summary>
        private void Deactive(Animator animator)
        {
            animator.enabled = false;
            if (withGameObject)
            {
                animator.gameObject.SetActive(false);
            }
        }
    }
}
