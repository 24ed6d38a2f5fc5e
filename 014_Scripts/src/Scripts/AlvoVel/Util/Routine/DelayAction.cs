/*
 * Invokes the action event delay seconds after each enable; every enable starts a new wait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace AlvoVel {
	[Description("enable 된 뒤, delay초 후 action을 실행합니다.")]
	public class DelayAction : SMonoBehaviour {

		public float delay;
		public UnityEvent action;

		void OnEnable() {
			StartCoroutine(DelayCall());
		}

		IEnumerator DelayCall() {
			yield return new WaitForSeconds(delay);
			action.Invoke();
		}
	}
}
