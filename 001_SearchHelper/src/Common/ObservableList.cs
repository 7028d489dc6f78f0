using System.Collections.ObjectModel;

namespace Common
{
	public delegate void Action();

	/// <summary>
	/// A list that raises CollectionChanged, with the List&lt;T&gt; lookups its callers use.
	/// </summary>
	public class ObservableList<T> : ObservableCollection<T>
	{
		public T Find(System.Predicate<T> match)
		{
			foreach (T item in this)
			{
				if (match(item))
				{
					return item;
				}
			}
			return default(T);
		}

		public bool Exists(System.Predicate<T> match)
		{
			foreach (T item in this)
			{
				if (match(item))
				{
					return true;
				}
			}
			return false;
		}
	}
}
