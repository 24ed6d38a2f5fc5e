using System;
using System.Collections;
using System.Collections.Generic;

namespace MINEZA
{
  public enum ChangedType
  {
    Added,
    Updated,
    Removed
  }

  /// <summary>
  /// A dictionary that raises Changed whenever an entry is added, updated or removed.
  /// </summary>
  /// <typeparam name="K">Key type</typeparam>
  /// <typeparam name="V">Value type</typeparam>
  public class EventDictionary<K, V> : IEnumerable<KeyValuePair<K, V>>
  {
    /// <summary>
    /// The actual values.
    /// </summary>
    protected Dictionary<K, V> value = new Dictionary<K, V>();

    /// <summary>
    /// Raised with the change, the key, the previous value and the new value.
    /// </summary>
    public event Action<ChangedType, K, V, V> Changed;

    public int Count => value.Count;
    public ICollection<K> Keys => value.Keys;

    public virtual V this[K key]
    {
      get => value[key];
      set
      {
        var had = TryGetValue(key, out var previous);
        this.value[key] = value;
        InvokeChanged(had ? ChangedType.Updated : ChangedType.Added, key, previous, value);
      }
    }

    public virtual bool TryGetValue(K key, out V value) => this.value.TryGetValue(key, out value);

    public virtual void Add(K key, V value)
    {
      this.value.Add(key, value);
      InvokeChanged(ChangedType.Added, key, default, value);
    }

    public virtual bool Remove(K key)
    {
      if (!value.TryGetValue(key, out var previous) || !value.Remove(key))
        return false;
      InvokeChanged(ChangedType.Removed, key, previous, default);
      return true;
    }

    protected void InvokeChanged(ChangedType type, K key, V previousValue, V currentValue)
    {
      Changed?.Invoke(type, key, previousValue, currentValue);
    }

    public IEnumerator<KeyValuePair<K, V>> GetEnumerator() => value.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
