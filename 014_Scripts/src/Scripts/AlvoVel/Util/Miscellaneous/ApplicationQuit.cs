/*
 * Quits the application after logging the call at error level; Do exposes this as a button.
 */
using UnityEngine;

namespace AlvoVel {
	public class ApplicationQuit : SMonoBehaviour {
		[Button]
		public void Do() {
			Quit();
		}

		public static void Quit() {
			SLog.Error(nameof(ApplicationQuit),"Quit()");
			Application.Quit();
		}
	}
}
