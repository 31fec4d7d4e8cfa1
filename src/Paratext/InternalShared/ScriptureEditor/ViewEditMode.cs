namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>How a view's text is edited (a view's settings name it).</summary>
	public enum ViewEditMode
	{
		/// <summary>As the view shows it.</summary>
		Normal,
		/// <summary>As USFM markers and text.</summary>
		Usfm,
		/// <summary>Not at all.</summary>
		ReadOnly,
	}

	/// <summary>The kinds of secondary view shown beside a view (a view's settings name them).</summary>
	public enum SecondaryViewCategories
	{
		/// <summary>
		/// Footnotes is 0, the default value of a field of this type.
		/// </summary>
		Footnotes,
		CrossReferences,
		Notes,
	}
}
