/*
 * Marks a world position that the linked map turns into one grid cell, with its travel price, a
 * block flag and the points it links to.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVel.Astar
{
    // 이동 가능 위치 지점. 유닛의 이동 가능 위치는 포인트의 이동 가능을 기준으로 맞춥니다.
    public class AstarLinkedMapPoint : SMonoBehaviour
    {
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public List<AstarLinkedMapPoint> link;
        public int price;
        public bool block;

        private void OnValidate()
        {
            if (link != null)
            {
                for (int i = 0; i < link.Count; i++)
                {
                    if (!link[i])
                    {
                        // Drops destroyed or empty entries; i-- rechecks the index that the next
                        // entry shifts into.
                        link.RemoveAt(i--);
                    }
                }
            }
        }
    }

}
