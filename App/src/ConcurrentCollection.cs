using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;

/// <summary>
/// A bound collection written from worker threads: every change runs under one lock, on the
/// thread (context) that created it when there is one, so the view sees changes in order.
/// </summary>
public class ConcurrentCollection<T> : IEnumerable<T>
{
    private readonly object _sync = new object();
    private readonly SynchronizationContext _context = SynchronizationContext.Current;

    public ConcurrentCollection(ObservableCollection<T> source)
    {
        Source = source;
    }

    public ObservableCollection<T> Source { get; }

    public int Count
    {
        get { lock (_sync) { return Source.Count; } }
    }

    private void Run(Action action)
    {
        if (_context == null || SynchronizationContext.Current == _context)
        {
            lock (_sync) { action(); }
        }
        else
        {
            _context.Send(_ => { lock (_sync) { action(); } }, null);
        }
    }

    public void Add(T item) => Run(() => Source.Add(item));

    public void Insert(int index, T item) => Run(() => Source.Insert(index, item));

    public void AddRange(IEnumerable<T> items) => Run(() => { foreach (T item in items) Source.Add(item); });

    public bool Remove(T item)
    {
        bool removed = false;
        Run(() => removed = Source.Remove(item));
        return removed;
    }

    public void Clear() => Run(Source.Clear);

    public bool Contains(T item)
    {
        lock (_sync) { return Source.Contains(item); }
    }

    public int IndexOf(T item)
    {
        lock (_sync) { return Source.IndexOf(item); }
    }

    /// <summary>
    /// Rebuilds the view over the source (sort, grouping).
    /// </summary>
    public void Refresh() => Run(() => CollectionViewSource.GetDefaultView(Source)?.Refresh());

    public IEnumerator<T> GetEnumerator()
    {
        lock (_sync) { return Source.ToList().GetEnumerator(); }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
