/*
 * Holds the id by which a GameObject is referenced in UTML text. GetIdOrMake creates an id from
 * the object's name plus the first eight hex digits of a new GUID when the id is empty. Every
 * change goes through OnValidate, which turns each run of spaces and slashes into one underscore.
 */
using AlvoVel;
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace UTML
{
    [IgnoreUtml]
    public class UtmlElement : SMonoBehaviour
    {
        [Serializable]
        public class ObjectId
        {
            public string id;
            public Component comp;
        }
        public string id;

        public string GetId(object component) => id;

        /// <summary>
        /// The + makes a run count as one match, so "My Cube / A" becomes "My_Cube_A".
        /// </summary>
        static Regex validateID = new Regex(@"[ /]+");
        void OnValidate()
        {
            if (id != null && validateID.IsMatch(id))
            {
                id = validateID.Replace(id, "_");
            }
        }

        public string GetIdOrMake(object component)
        {
            if (id.IsEmpty())
            {
                id = name + System.Guid.NewGuid().ToString("N").Substring(0, 8);
                OnValidate();
            }
            return GetId(component);
        }

        internal void SetId(GameObject targetGO,  string value)
        {
            if (id != value)
            {
                id = value;
                OnValidate();
            }
        }
    }

}
