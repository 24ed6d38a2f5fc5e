using System;
using System.Collections.Generic;
using LitJson;

namespace MINEZA
{
  /// <summary>
  /// A dictionary with default property values.
  /// The keys are represented in strings.
  /// When a key does not exist in the actual values dictionary,
  /// the DefaultValues dictionary is checked. If it exists there, the value is returned.
  /// If the value also does not exist in the DefaultValues, a default value will be returned.
  /// </summary>
  /// <typeparam name="V">Value type of the dictionary</typeparam>
  public class PropertyDictionary<V> : EventDictionary<string, V> where V : IEquatable<V>
  {
    /// <summary>
    /// Similar to Dictionary and EventDictionary's this[index] accessor.
    /// Except this will not throw an exception when the key is not found.
    /// Instead, it will return a default object.
    /// </summary>
    /// <param name="key">Key</param>
    public override V this[string key]
    {
      get
      {
        // The getter never throws: a stored value wins, then a default, and a key in neither
        // returns default(V) because the miss leaves val at its default.
        if (value.TryGetValue(key, out V val))
          return val;
        DefaultValues.TryGetValue(key, out val);
        return val;
      }
      set
      {
        base[key] = value;
      }
    }

    /// <summary>
    /// Default property values.
    /// </summary>
    [JsonIgnore]
    private Dictionary<string, V> DefaultValues = new Dictionary<string, V>();

    /// <summary>
    /// Gets a value from the dictionary, falling back to the default values.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="value">Value</param>
    /// <returns>True, when the key was found</returns>
    public override bool TryGetValue(string key, out V value)
    {
      // Stored values shadow defaults, so this returns true even for a key that has only a
      // default.
      return this.value.TryGetValue(key, out value) || DefaultValues.TryGetValue(key, out value);
    }

    /// <summary>
    /// Add a KeyValuePair to this dictionary.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="value">Value</param>
    public override void Add(string key, V value)
    {
      // Add takes the same path as assignment through the indexer.
      this[key] = value;
    }

    /// <summary>
    /// Remove a KeyValuePair from this dictionary
    /// using the specified key.
    /// If the event is listening, the Removed event type will be invoked.
    /// </summary>
    /// <param name="key">Key to remove</param>
    /// <returns>True, if the key was successfully removed from this dictionary</returns>
    public override bool Remove(string key)
    {
      // The removed value is read before removal and may be only a default; only keys in the
      // stored values can be removed, so a default-only key returns false.
      if (TryGetValue(key, out var removingValue))
        if (value.Remove(key))
        {
          // The event's new value is what the key shows after removal: its default if one is set,
          // else default(V).
          InvokeChanged(ChangedType.Removed, key, removingValue, this[key]);
          return true;
        }
      return false;
    }

    /// <summary>
    /// Set a default value for a specific key.
    /// Invokes the Added or Updated event type if the previous value
    /// is not the same as the current value.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="value">Default value</param>
    public void SetDefaultValue(string key, V value)
    {
      // The previous value counts defaults too, so "Updated" is reported whenever the key was
      // visible before, stored or default.
      var hadPreviousValue = TryGetValue(key, out var previousValue);
      DefaultValues[key] = value;

      var currentValue = this[key];
      // A default set under a stored value changes nothing visible and raises no event.
      if (!currentValue.Equals(previousValue))
        InvokeChanged(hadPreviousValue ? ChangedType.Updated : ChangedType.Added, key, previousValue, value);
    }
  }
}
