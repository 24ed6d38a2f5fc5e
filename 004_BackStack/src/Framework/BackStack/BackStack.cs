/*
 * Keeps a static stack of IBackElement entries and sends each Escape key release to the most
 * recent one. Components push themselves when enabled and pop themselves when disabled. When
 * nothing is stacked, Escape falls back to an exit confirmation object, a button click or quitting
 * the app. SceneExit lets registered conditions stop the quit.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Seltevel
{
	public class BackStack : SMonoBehaviour
	{
		/// <summary>
		/// Each delegate that returns true stops SceneExit before it quits.
		/// </summary>
		public static List<System.Func<bool>> SceneExitCondition = new List<System.Func<bool>>();

		public static event System.Action OnSceneExitBegin;

		private static List<IBackElement> stacks = new List<IBackElement>();
		public static bool WasAppQuit = false;

		public bool forceQuit = true;
		public bool clearStacks = true;

		[HideInInspector]
		public UITransition exitConfirm;
		public GameObject confirmExit;

		public static bool Push(GameObject go)
		{
			IBackElement elem = go.GetComponent<IBackElement>();
			if(elem != null) return Push(elem);
			else return false;
		}
		/// <summary>
		/// Duplicates are ignored and return false, so pushing the same element twice keeps one
		/// entry.
		/// </summary>
		public static bool Push(IBackElement elem)
		{
			if(stacks.Contains(elem) == false)
			{
				stacks.Add(elem);
				return true;
			}
			return false;
		}
		public static bool Pop(GameObject go)
		{
			IBackElement elem = go.GetComponent<IBackElement>();
			if(elem != null) return Pop(elem);
			else return false;
		}
		/// <summary>
		/// Removes the element together with every entry pushed after it; for a stack A, B, C,
		/// popping B leaves only A.
		/// </summary>
		public static bool Pop(IBackElement elem)
		{
			for(int i=stacks.Count-1; i>=0; --i)
			{
				if(stacks[i] == elem) stacks.RemoveRange(i, stacks.Count-i);
			}
			return false;
		}

		public static int Count => stacks.Count;

		public static void AppQuit()
		{
			WasAppQuit = true;
			Application.Quit();
		}
		public static void SceneExit()
		{
			if (OnSceneExitBegin != null) OnSceneExitBegin();
            for (int i = 0; i < SceneExitCondition.Count; ++i)
            {
                if (SceneExitCondition[i]()) return;
            }
            AppQuit();
        }

		public static void ClearStack()
		{
			stacks.Clear();
		}

		void Awake()
		{
			if(clearStacks) ClearStack();
		}
		void OnDestroy()
		{
			if (clearStacks) ClearStack();
		}
		/// <summary>
		/// Moves a value set in the hidden exitConfirm field over to confirmExit and then clears
		/// exitConfirm.
		/// </summary>
		private void OnValidate()
		{
			if(exitConfirm)
			{
				confirmExit = exitConfirm.gameObject;
				exitConfirm = null;
			}
		}
		void Update()
        {
			if (Input.GetKeyUp (KeyCode.Escape))
            {
				IBackElement elem = null;
				// Discards null entries at the top; if every entry is null the stack empties and
				// elem stays null.
				while(stacks.Count > 0 && (elem = stacks.Last()) == null)
				{
					stacks.RemoveAt (stacks.Count - 1);
				}
				if (elem != null)
				{
					elem.OnBack();
				}
				else
				{
					if (exitConfirm != null)
					{
						exitConfirm.Show();
					}
					else if(confirmExit != null)
					{
						var ti = confirmExit.GetComponent<UITransition>();
						if (ti)
						{
							ti.Show();
						}
						else
						{
							var b = confirmExit.GetComponent<Button>();
							if (b != null) b.onClick.Invoke();
							else AppQuit();
						}
					}
					else
					{
						AppQuit();
					}
				}
			}
		}
		// UnityEvent
		public void Exit()
		{
			SceneExit();
		}
	}
}
