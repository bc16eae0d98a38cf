/*
 * A collection keyed by each item's runtime type, with generic helpers that match items by "is T",
 * so base classes and interfaces match too. GetKeyForItem keys items by exact type, so adding two
 * items of the same exact type is rejected by KeyedCollection. Find, FindAll and the Remove
 * helpers walk the list in insertion order instead of doing a key lookup.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;

public class DTKeyedByTypeCollection<TItem> : KeyedCollection<Type, TItem>
{
	public DTKeyedByTypeCollection()
	{
	}

    public DTKeyedByTypeCollection(IEnumerable<TItem> items)
    {
        foreach (TItem item in items)
        {
            this.Add(item);
        }
    }
	
	/// <summary>
	/// Returns the position of the first item that is a T, or -1 when none is. For [A, B] with B
	/// derived from A, GetIndexForKey&lt;A&gt;() is 0.
	/// </summary>
	public int GetIndexForKey<T>()
	{
		int i = 0;
		
		foreach (TItem item in this)
		{
			if (item is T)
			{
				return i;
			}
			i++;
		}
		
		return -1;
	}
	
	protected override Type GetKeyForItem(TItem item)
	{
		return item.GetType();
	}
	
	/// <summary>
	/// Returns the first item that is a T, or default(T) when none is, which is null for reference
	/// types.
	/// </summary>
	public T Find<T>()
	{
		foreach (TItem item in this)
		{
			if (item is T)
			{
				return (T)(object)item;
			}
		}
		
		return default(T);
	}
	
	public Collection<T> FindAll<T>()
	{
		Collection<T> all = new Collection<T>();
		
		foreach (TItem item in this)
		{
			if (item is T)
			{
				all.Add((T)(object)item);
			}
		}
		
		return all;
	}
	
	protected override void InsertItem(int index, TItem kind) 
	{ 
		base.InsertItem(index, kind); 
	} 
	
	protected override void SetItem(int index, TItem kind) 
	{
		base.SetItem(index, kind); 
	} 
	
	/// <summary>
	/// Returning straight after Remove keeps the enumerator from advancing over the changed list.
	/// </summary>
	public T Remove<T>()
	{
		foreach (TItem item in this)
		{
			if (item is T)
			{
				this.Remove(item);
				return (T)(object)item;
			}
		}
		
		return default(T);
	}
	
	/// <summary>
	/// Matches are gathered first so the collection is not changed while it is enumerated, and the
	/// removed items are returned.
	/// </summary>
	public Collection<T> RemoveAll<T>()
	{
		Collection<T> all = FindAll<T>();
		
		foreach (T item in all)
		{
			this.Remove((TItem)(object)item);
		}
		
		return all;
	}
}
