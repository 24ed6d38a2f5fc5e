/*
 * Writes FPS stats to a text element: Awake subscribes to the required FpsTracker's tick, and each
 * tick fills the format's five placeholders.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace AlvoVel {
	[Description("{0} = Uptime\n{1} = CurrentFPS\n{2} = AverageFPS\n{3} = MinFPS\n{4} = MaxFPS")]
	[RequireComponent(typeof(FpsTracker))]
	public class FpsTrackerUI : SMonoBehaviour {
		const string TAG = nameof(FpsTrackerUI);

		public PreparedText text;

		FpsTracker tracker;

		void Awake() {
			var fps = GetComponent<FpsTracker>();
			fps.AddOnTick(OnTick);
		}

		void OnTick(FpsTracker tracker) {
			// Time.time since startup fills the {0} uptime slot.
			var time = Time.time;
			text.SetFormat(time, tracker.CurrentFPS,tracker.AverageFPS,tracker.MinFPS,tracker.MaxFPS);
		}
	}
}
