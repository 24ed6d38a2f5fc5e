/*
 * Relays application quit, pause and focus messages to static events through one hidden,
 * persistent object that is created automatically when play starts. IsPlaying stays true from that
 * startup until quit.
 */
using System;
using UnityEngine;

namespace AlvoVel
{
	public class UnityApplicationCallback : SMonoBehaviour
	{
		static public event System.Action onApplicationQuit;
		static public event System.Action<bool> onApplicationPause;
		static public event System.Action<bool> onApplicationFocus;

		public static bool IsPlaying { get; private set; }

		[RuntimeInitializeOnLoadMethod]
		public static void Initialize() {
			GameObject gameObject = new GameObject(nameof(UnityApplicationCallback), typeof(UnityApplicationCallback));
			SLog.DebugCtx(gameObject, $"Create GameObject {nameof(UnityApplicationCallback)}");
			gameObject.hideFlags = HideFlags.HideInHierarchy;
			DontDestroyOnLoad(gameObject);
			IsPlaying = true;
		}

		void OnApplicationQuit()
		{
			// Cleared before the handlers run, so they already see the app as not playing.
			IsPlaying = false;
			onApplicationQuit?.Invoke();
		}

		void OnApplicationPause(bool pause)
		{
			onApplicationPause?.Invoke(pause);
		}

		void OnApplicationFocus(bool focus)
		{
			onApplicationFocus?.Invoke(focus);
		}
	}
}
