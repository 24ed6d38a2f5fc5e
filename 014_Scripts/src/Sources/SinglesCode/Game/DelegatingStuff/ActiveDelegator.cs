/*
 * Each frame, combines the active state of the delegator objects by And or Or and writes the
 * result to every delegatee. It disables itself when either list is null or empty.
 */
using UnityEngine;

public class ActiveDelegator : SMonoBehaviour
{
    public Object[] delegator;
    public Object[] delegatee;

    public CompareType compare;

    void OnEnable()
    {
        if (delegator == null || delegator.Length == 0 ||
            delegatee == null || delegatee.Length == 0)
            enabled = false;
    }

    /// <summary>
    /// Repeats the empty-list check whenever inspector values change.
    /// </summary>
    void OnValidate()
    {
        OnEnable();
    }

    void Update()
    {
        var value = false;
        foreach (var del in delegator)
        {
            // And: true only if every delegator is active, stopping at the first inactive one.
            if (compare == CompareType.And)
            {
                if (del.IsComplexActiveSelf())
                {
                    value = true;
                }
                else
                {
                    value = false;
                    break;
                }
            }
            else if (compare == CompareType.Or)
            {
                // Or: true as soon as one delegator is active; false when none is.
                if (del.IsComplexActiveSelf())
                {
                    value = true;
                    break;
                }
            }
        }

        foreach (var dele in delegatee)
            dele.SetComplexActiveSelf(value);
    }

    public enum CompareType
    {
        And,
        Or
    }
}
