/*
 * Wraps a string-keyed dictionary so that each change made through it raises PropertyChanged with
 * the affected key as the property name, letting listeners watch single entries. The indexer, both
 * Add overloads and both Remove overloads notify for one key, and Clear notifies once with an
 * empty name. Reads, enumeration and CopyTo go straight to the inner dictionary and raise nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Extensibility
{
  public class DataHelper :
    IDictionary<string, object>,
    ICollection<KeyValuePair<string, object>>,
    IEnumerable<KeyValuePair<string, object>>,
    INotifyPropertyChanged
  {
    Dictionary<string, object> _dict = new Dictionary<string, object>();
    public event PropertyChangedEventHandler PropertyChanged;

    public object this[string key]
    {
      get
      {
        // A missing key yields null rather than throwing, so a stored null and an absent key look
        // the same; use ContainsKey or TryGetValue to tell them apart.
        if (!_dict.ContainsKey(key)) return null;
        return _dict[key];
      }
      set
      {
        // Notifies on every write, even when the new value equals the old one.
        _dict[key] = value;
        RaisePropertyChanged(key);
      }
    }

    public void Add(string key, object value)
    {
      // Dictionary.Add throws on a duplicate key before the notification line is reached.
      _dict.Add(key, value);
      RaisePropertyChanged(key);
    }

    public bool Remove(string key)
    {
      bool b = _dict.Remove(key);
      if (b)
        RaisePropertyChanged(key);
      return b;

    }

    public bool ContainsKey(string key)
    {
      return _dict.ContainsKey(key);
    }

    public bool TryGetValue(string key, out object value)
    {
      return _dict.TryGetValue(key, out value);
    }

    public ICollection<string> Keys
    {
      get { return _dict.Keys; }
    }

    public ICollection<object> Values
    {
      get { return _dict.Values; }
    }

    public int Count
    {
      get { return _dict.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    public void Clear()
    {
      _dict.Clear();
      // An empty property name is the usual signal that all properties changed, since no single
      // key can be reported.
      RaisePropertyChanged(string.Empty);
    }

    public void Add(KeyValuePair<string, object> item)
    {
      Add(item.Key, item.Value);
    }

    public bool Contains(KeyValuePair<string, object> item)
    {
      return ((ICollection<KeyValuePair<string, object>>)_dict).Contains(item);
    }

    public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
    {
      ((ICollection<KeyValuePair<string, object>>)_dict).CopyTo(array, arrayIndex);
    }

    public bool Remove(KeyValuePair<string, object> item)
    {
      // Removes only when both key and value match, so a pair with the right key but a different
      // value leaves the entry and raises nothing.
      bool b = ((ICollection<KeyValuePair<string, object>>)_dict).Remove(item);
      if (b)
        RaisePropertyChanged(item.Key);
      return b;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
      return _dict.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private void RaisePropertyChanged(string sKey)
    {
      if (PropertyChanged == null) return;

      PropertyChanged(this, new PropertyChangedEventArgs(sKey));
    }
  }
}
