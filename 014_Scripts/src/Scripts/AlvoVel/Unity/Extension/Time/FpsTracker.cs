/*
 * Counts frames in windows of just over one second and keeps current, average, minimum and maximum
 * FPS. At the end of each window it raises onTick and logs if useLog is set. All counters reset on
 * each enable.
 */
using UnityEngine;
using UnityEngine.Events;

namespace AlvoVel {
	public class FpsTracker : SMonoBehaviour {
		const string TAG = nameof(FpsTracker);

		public class FpsEvent : UnityEvent<FpsTracker> { }

		[SerializeField]
		bool useLog = true;

		[SerializeField]
		FpsEvent onTick;

		public float CurrentFPS { get; private set; }
		public float AverageFPS { get; private set; }
		public float MinFPS { get; private set; }
		public float MaxFPS { get; private set; }

		float elapsedTime=0;

		decimal totalFPS;
		long totalCount;
		int frame;

		void OnEnable() {
			elapsedTime = 0;
			CurrentFPS = 0;
			AverageFPS = 0;
			MinFPS = 0;
			MaxFPS = 0;
			totalFPS = 0;
			totalCount = 0;
			frame = 0;
		}

		void Update() {

			frame++;
			elapsedTime += Time.deltaTime;

			if (elapsedTime > 1) {
				// Subtracting one rather than zeroing carries the overshoot into the next window;
				// for example, 1.02s leaves 0.02s.
				elapsedTime--;
				CurrentFPS = frame;

				totalFPS += frame;
				totalCount++;
				AverageFPS = (float)(totalFPS / totalCount);

				// Zero means no window has been measured yet, so the first window's count seeds
				// the minimum.
				if (MinFPS == 0 || frame < MinFPS) MinFPS = frame;
				if (frame > MaxFPS) MaxFPS = frame;

				frame = 0;

				onTick?.Invoke(this);

				if (useLog) {
					SLog.Info(TAG, $"current:{CurrentFPS:f0}fps / average: {AverageFPS:f1}fps / min: {MinFPS} / max: {MaxFPS}");
				}
			}
		}

		public void AddOnTick(UnityAction<FpsTracker> listener) {
			// Created on the first listener, since onTick can still be null here.
			if (onTick == null) onTick = new FpsEvent();
			onTick.AddListener(listener);
		}

		public void RemoveOnTick(UnityAction<FpsTracker> listener) {
			if (onTick == null) return;
			onTick.RemoveListener(listener);
		}
	}
}
