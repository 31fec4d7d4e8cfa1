namespace Paratext.Data.Filters
{
	/// <summary>A filter of items of a list: it lets an item through or not.</summary>
	public abstract class FilterComponent<T>
	{
		public abstract bool Accept(T item);
	}
}
