using System.Collections.Generic;
using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// A set of RadioItems of which one at most is on.
    /// </summary>
    public class RadioGroup : SMonoBehaviour
    {
        [SerializeField]
        List<RadioItem> children = new List<RadioItem>();

        /// <summary>The items, in order; the RadioItems under the group when none were set.</summary>
        public List<RadioItem> Children => children;

        /// <summary>The index of the item that is on, or -1; setting it turns that item on (-1: turns them all off).</summary>
        public int SelectedIndex
        {
            // Missing or destroyed items are skipped. If two items are on, the first one in the
            // list wins.
            get => children.FindIndex(item => item && item.IsOn);
            // Any value other than -1 must be a valid index, or the list throws. The other items
            // are turned off only once Awake has linked the item to this group.
            set { if (value == -1) TurnOthersOff(null); else children[value].IsOn = true; }
        }

        void Awake()
        {
            // Only an empty serialized list is filled, and inactive children count too.
            if (children.Count == 0) children.AddRange(GetComponentsInChildren<RadioItem>(true));
            foreach (var item in children)
                if (item) item.group = this;
        }

        internal void TurnOthersOff(RadioItem on)
        {
            foreach (var item in children)
                if (item && item != on) item.IsOn = false;
        }
    }

    /// <summary>
    /// One choice of a RadioGroup: turning it on turns the group's other items off.
    /// </summary>
    public class RadioItem : SMonoBehaviour
    {
        [SerializeField]
        bool isOn;

        internal RadioGroup group;

        public bool IsOn
        {
            get => isOn;
            set
            {
                isOn = value;
                // Turning an item off never turns another on, so the group can end up with none
                // on.
                if (value && group) group.TurnOthersOff(this);
            }
        }
    }
}
