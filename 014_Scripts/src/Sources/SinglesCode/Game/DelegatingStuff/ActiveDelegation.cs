/*
 * On enable, turns `activeTarget` objects on and `deactiveTarget` objects off; on disable it does
 * the reverse. `useEnable` and `useDisable` each gate one direction.
 */
using UnityEngine;

[Description("컴포넌트가 enable되거나 disable될때 대상들을 끄거나 킵니다. \r\nenable될때 activeTargets는 켜지며, deactiveTargets는 꺼집니다.\r\ndisable될때 activeTargets는 꺼지며, deactiveTargets는 켜집니다.")]
public class ActiveDelegation : SMonoBehaviour
{
    public GameObject[] activeTarget;
    public GameObject[] deactiveTarget;

    public bool useEnable = true;
    public bool useDisable = true;

    void OnEnable()
    {
        if (useEnable)
        {
            activeTarget.SetActive(true);
            deactiveTarget.SetActive(false);
        }
    }

    void OnDisable()
    {
        if (useDisable)
        {
            activeTarget.SetActive(false);
            deactiveTarget.SetActive(true);
        }
    }
}
