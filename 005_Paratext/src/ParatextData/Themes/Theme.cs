using System;

namespace Paratext.Data.Themes
{
	/// <summary>The colour theme in use; a platform sets its own.</summary>
	public abstract class Theme
	{
		public static Theme Current { get; set; }

		/// <summary>Replaces the theme's colour tokens in a text such as a style sheet.</summary>
		public virtual string ReplaceTokens(string text, bool forHtml) => throw new NotImplementedException("J05");
	}
}
