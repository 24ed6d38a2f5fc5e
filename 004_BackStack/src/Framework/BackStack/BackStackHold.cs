/*
 * Holds a back stack slot while enabled; its empty OnBack makes Escape do nothing instead of
 * reaching lower entries or the exit fallback.
 */
using UnityEngine;

namespace Seltevel
{
	public class BackStackHold : SMonoBehaviour, IBackElement 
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
		}
		#endregion
	}
}
