namespace Paratext.Data.Filters
{
	/// <summary>A filter of items of a list: it lets an item through or not.</summary>
	public abstract class FilterComponent<T>
	{
		/// <summary>
		/// Clone is shallow: a subclass holding lists or other objects shares them with its copy
		/// unless it overrides Clone.
		/// </summary>
		public abstract bool Accept(T item);

		/// <summary>A copy of the filter.</summary>
		public virtual FilterComponent<T> Clone() => (FilterComponent<T>)MemberwiseClone();

		/// <summary>Whether the filter lets through what another does.</summary>
		protected virtual bool Equals(FilterComponent<T> other) => ReferenceEquals(this, other);

		/// <summary>The order filters are applied in (the lowest first).</summary>
		public virtual int Priority => 0;

		/// <summary>What the filter lets through, for the user.</summary>
		public virtual string Description => "";
	}
}
