// Stand-in for NGUI (UI asset): BetterList<T>, NGUI's list with a public size (here also Count).
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class BetterList<T> : IEnumerable<T> {
	List<T> _items = new List<T>();

	public int size { get { return _items.Count; } }
	public int Count { get { return _items.Count; } }
	// Like NGUI's spare buffer, reading just past the end gives the default (IWManager reads a walked path's next entry so).
	public T this[int i] { get { return i < _items.Count ? _items[i] : default(T); } set { _items[i] = value; } }

	public void Add(T item) { _items.Add(item); }
	public bool Remove(T item) { return _items.Remove(item); }
	public void RemoveAt(int index) { _items.RemoveAt(index); }
	public void Clear() { _items.Clear(); }
	public void Sort(Comparison<T> comparer) { _items.Sort(comparer); }

	// Removes and returns the last item (default when empty).
	public T Pop() {
		if (_items.Count == 0) return default(T);
		T last = _items[_items.Count - 1];
		_items.RemoveAt(_items.Count - 1);
		return last;
	}

	// By index, so that the list may change while it is walked (as NGUI's does).
	public IEnumerator<T> GetEnumerator() {
		for (int i = 0; i < _items.Count; i++) yield return _items[i];
	}
	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
