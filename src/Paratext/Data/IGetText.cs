using System;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>A source of Scripture text by reference: a project, a revision of one, or a text derived from one.</summary>
	public interface IGetText
	{
		/// <summary>The text of the verse's chapter (singleChapter) or book, mapped into the source's versification when doMapIn.</summary>
		string GetText(VerseRef vref, bool singleChapter, bool doMapIn);

		/// <summary>
		/// The event arguments carry nothing, so a reader must read the text again to see what
		/// changed.
		/// </summary>
		event EventHandler<TextChangedEventArgs> TextChanged;
	}

	/// <summary>Tells an <see cref="IGetText"/>'s readers that its text changed.</summary>
	public class TextChangedEventArgs : EventArgs
	{
	}
}
