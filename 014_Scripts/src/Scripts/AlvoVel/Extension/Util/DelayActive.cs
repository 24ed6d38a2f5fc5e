/*
 * Keeps the listed objects inactive while enabled and turns them on delay seconds after each
 * enable.
 */
using UnityEngine;
using System.Collections;

namespace AlvoVel {
	[Description("delay 초 후 객체를 활성화합니다.")]
	public class DelayActive : SMonoBehaviour {

		public float delay;
		public GameObject[] objects;

		void OnEnable() {
			objects.SetActive(false);
			StartCoroutine(DelayCall());
		}

		IEnumerator DelayCall() {
			yield return new WaitForSeconds(delay);
			objects.SetActive(true);
		}

		void OnDisable() {
			// Hidden again so each enable starts from inactive.
			objects.SetActive(false);
		}
	}
}
