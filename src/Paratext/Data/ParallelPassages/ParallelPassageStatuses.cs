using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.ParallelPassages
{
	/// <summary>
	/// The state of a parallel passage in a project: not yet checked, marked finished (Ignored: its differences are
	/// accepted), finished and still as it was marked (Match), marked but changed since (OutOfDate), its verse has no text, or
	/// its book isn't in the project (Untrained).
	/// </summary>
	[Flags]
	public enum PassageStates
	{
		/// <summary>
		/// Each state is its own bit, so a set of states can be combined into one filter.
		/// </summary>
		NotChecked = 1, Ignored = 2, OutOfDate = 4, Match = 8, MissingText = 16, Untrained = 32
	}

	/// <summary>
	/// A project's states of its parallel passages, kept in its ParallelPassages.xml: each passage marked finished, with the
	/// text its verse had then. A passage is its head verse and all its verses (in the original versification).
	/// </summary>
	public sealed class ParallelPassageStatuses
	{
		const string FileName = "ParallelPassages.xml";
		readonly ScrText _scrText;
		readonly PassageStatusList _list;

		ParallelPassageStatuses(ScrText scrText)
		{
			_scrText = scrText;
			string path = Path.Combine(scrText.Directory, FileName);
			_list = Memento.FromXmlString<PassageStatusList>(File.Exists(path) ? File.ReadAllText(path) : null);
		}

		/// <summary>The project's passage states as its file has them now.</summary>
		public static ParallelPassageStatuses Get(ScrText scrText) => new ParallelPassageStatuses(scrText);

		/// <summary>Whether a passage in this state can be marked finished or unfinished.</summary>
		public static bool IsSettableState(PassageStates state) => state != PassageStates.MissingText && state != PassageStates.Untrained;

		/// <summary>
		/// The head verse, ':' and the verses joined by ';'. The same verses in another order give
		/// another key, so they are another passage.
		/// </summary>
		static string Key(VerseRef verse, List<VerseRef> verses) => verse + ":" + string.Join(";", verses);

		PassageStatus Find(VerseRef verse, List<VerseRef> verses) => _list.Passages.FirstOrDefault(p => p.Key == Key(verse, verses));

		public PassageStates GetPassageState(VerseRef verse, List<VerseRef> verses)
		{
			// The book check comes before the text check, so a passage in a missing book is
			// Untrained, never MissingText.
			if (!_scrText.BooksPresentSet.IsSelected(verse.BookNum))
				return PassageStates.Untrained;
			string text = new ParallelPassageCurrentVersion(_scrText, verse).GetText();
			if (string.IsNullOrWhiteSpace(text))
				return PassageStates.MissingText;
			PassageStatus status = Find(verse, verses);
			if (status == null)
				return PassageStates.NotChecked;
			// Any change to the verse's text after it was marked makes the passage OutOfDate until
			// it is marked again.
			return status.Text == text ? PassageStates.Match : PassageStates.OutOfDate;
		}

		/// <summary>Marks the passage finished (Ignored), keeping its verse's text, or not (NotChecked), and saves the states.</summary>
		public void SetPassageState(VerseRef verse, List<VerseRef> verses, PassageStates state)
		{
			// Removing first keeps one status per key. Any state other than Ignored just clears
			// the mark.
			_list.Passages.RemoveAll(p => p.Key == Key(verse, verses));
			if (state == PassageStates.Ignored)
				_list.Passages.Add(new PassageStatus { Key = Key(verse, verses), Text = new ParallelPassageCurrentVersion(_scrText, verse).GetText() });
			using (WriteLockManager.Default.ObtainLock(WriteScope.ProjectFile(_scrText, FileName)))
				Memento.SetXml(_list, Path.Combine(_scrText.Directory, FileName));
		}

		/// <summary>The passage's verse as it was when it was marked finished (empty when it wasn't).</summary>
		public ParallelPassageVersion GetPreviousPassageVersion(VerseRef verse, List<VerseRef> verses) =>
			new ParallelPassageVersion(Find(verse, verses)?.Text ?? "");
	}

	/// <summary>The text of a passage's verse at some time.</summary>
	public class ParallelPassageVersion
	{
		readonly string _text;

		public ParallelPassageVersion(string text)
		{
			_text = text;
		}

		public virtual string GetText() => _text;
	}

	/// <summary>The text a passage's verse has now in a project (in the project's versification).</summary>
	public sealed class ParallelPassageCurrentVersion : ParallelPassageVersion
	{
		readonly ScrText _scrText;
		readonly VerseRef _verse;

		/// <summary>
		/// The text passed to the base is unused, because GetText is overridden.
		/// </summary>
		public ParallelPassageCurrentVersion(ScrText scrText, VerseRef verse) : base(null)
		{
			_scrText = scrText;
			_verse = verse;
		}

		public override string GetText()
		{
			// A clone, so the stored reference keeps its own versification.
			VerseRef verse = _verse.Clone();
			verse.ChangeVersificationWithRanges(_scrText.Settings.Versification);
			return _scrText.Parser.GetVerseTextSafe(verse);
		}
	}

	[XmlRoot("ParallelPassages")]
	public class PassageStatusList
	{
		[XmlElement("Passage")]
		public List<PassageStatus> Passages = new List<PassageStatus>();
	}

	/// <summary>A passage marked finished: its key (head verse: its verses) and the text its verse had.</summary>
	public class PassageStatus
	{
		[XmlAttribute]
		public string Key;

		[XmlText]
		public string Text;
	}
}
