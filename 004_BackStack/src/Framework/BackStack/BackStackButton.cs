/*
 * Lets Escape click the attached Button while this is enabled; pushing in both OnEnable and Start
 * still leaves one entry, because Push ignores duplicates.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
	[RequireComponent(typeof(Button))]
	public class BackStackButton : SMonoBehaviour, IBackElement
	{
		void OnEnable()
		{
			BackStack.Push (this);
		}
        void Start()
        {
            BackStack.Push(this);
        }
        void OnDisable()
		{
			BackStack.Pop (this);
		}

		#region IBackElement implementation
		public void OnBack ()
		{
			GetComponent<Button>().onClick.Invoke();
		}
		#endregion
	}
}
