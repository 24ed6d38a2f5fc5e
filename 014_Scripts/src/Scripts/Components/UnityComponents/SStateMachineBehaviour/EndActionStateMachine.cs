/*
 * Runs one configurable action on the Animator when a state machine is exited, a state is exited
 * or a state's first pass ends, each trigger switched by its own flag. actionName serves as
 * parameter, state or message name; actionValue serves as a number or, through IsAction, as a
 * flag.
 */
using UnityEngine;

namespace AlvoVel
{
    public class EndActionStateMachine : StateMachineBehaviour
    {
        public bool useMachineEnd = false;
        public bool useStateEnd = false;
        public bool useLoopEnd = true;

        public string actionName = "status";
        public float actionValue = 0f;
        public ActionType actionType;
        public enum ActionType
        {
            SetInt,
            SetBool,
            SetFloat,
            Trigger,
            PlayStateMachine,
            GameObjectActive,
            AnimatorActive,
            SendMessage,
        }
        /// <summary>
        /// Any nonzero value, 0.5 or -1 included, counts as true.
        /// </summary>
        public bool IsAction
        {
            get
            {
                return actionValue != 0;
            }
        }
        /// <summary>
        /// Set when the loop-end action fires and cleared on each state entry, so a looping state
        /// triggers it once per entry rather than every update after normalizedTime passes 1.
        /// </summary>
        private bool loopEnded;
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            loopEnded = false;
        }
        public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
            if (useMachineEnd)
                Action(animator);
        }
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (useStateEnd)
                Action(animator);
        }
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            if (useLoopEnd && !loopEnded && animatorStateInfo.normalizedTime > 1)
            {
                loopEnded = true;
                Action(animator);
            }
        }

        /// <summary>
        /// SetBool, GameObjectActive and AnimatorActive use IsAction rather than the raw value.
        /// </summary>
        private void Action(Animator animator)
        {
            switch (actionType)
            {
                case ActionType.SetInt:
                    // The cast truncates toward zero: 2.9 becomes 2, -1.5 becomes -1.
                    animator.SetInteger(actionName, (int)actionValue);
                    break;
                case ActionType.SetFloat:
                    animator.SetFloat(actionName, actionValue);
                    break;
                case ActionType.SetBool:
                    animator.SetBool(actionName, IsAction);
                    break;
                case ActionType.Trigger:
                    animator.SetTrigger(actionName);
                    break;
                case ActionType.PlayStateMachine:
                    animator.Play(actionName);
                    break;
                case ActionType.GameObjectActive:
                    animator.gameObject.SetActive(IsAction);
                    break;
                case ActionType.AnimatorActive:
                    animator.enabled = IsAction;
                    break;
                case ActionType.SendMessage:
                    // Calls a method named actionName on the components of the Animator's
                    // GameObject.
                    animator.SendMessage(actionName);
                    break;
            }
        }
    }
}
