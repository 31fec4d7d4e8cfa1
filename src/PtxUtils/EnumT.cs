namespace PtxUtils
{
	/// <summary>
	/// A named value of an open set of names (attribute names, permission types...): unlike a C# enum, any name
	/// read from a file is a value. <typeparamref name="T"/> only tells the sets apart.
	/// </summary>
	public readonly struct Enum<T> : System.IEquatable<Enum<T>>
	{
		public Enum(string internalValue)
		{
			// A null name is stored as empty.
			InternalValue = internalValue ?? "";
		}

		/// <summary>The name as it is written in files.</summary>
		public string InternalValue { get; }

		/// <summary>
		/// Names are compared ordinally and case-sensitively.
		/// </summary>
		public bool Equals(Enum<T> other) => InternalValue == other.InternalValue;
		public override bool Equals(object obj) => obj is Enum<T> other && Equals(other);
		/// <summary>
		/// default(Enum&lt;T&gt;) skips the constructor, so InternalValue can be null here.
		/// </summary>
		public override int GetHashCode() => (InternalValue ?? "").GetHashCode();
		public override string ToString() => InternalValue ?? "";
		public static bool operator ==(Enum<T> a, Enum<T> b) => a.Equals(b);
		public static bool operator !=(Enum<T> a, Enum<T> b) => !a.Equals(b);
	}
}
