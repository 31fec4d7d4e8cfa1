/*
 * Builds a JSON list with one term-rendering record per reference cell. Begin must run first to
 * create the list. Each BeginCell opens a record, and later verse-text and status calls fill that
 * record. ToOutputString serializes everything gathered so far.
 */
using System.Collections.Generic;
using Paratext.Data;
using Paratext.InternalShared.Terms;
using PTLite.jsonInterops;
using PTLite.jsonInterops.biblicalTerms;
using SIL.Scripture;

namespace SharedNonPortable
{
	public class JsonReferencesGenerator: IReferencesGenerator
	{
		public void Begin(List<ScrText> projects, IEnumerable<string> fontFamilies)
		{
			// Begin replaces any earlier list, so each run starts empty.
			_termRenderings = new TermRenderings();
		}

		public void End(int outsideOfVerseRange, int outsideOfCreatedBooks, bool listOfReferencesTruncated)
		{
		}

		public void BeginReference(VerseRef verseRef)
		{
		}

		public void EndReference()
		{
		}

		public void BeginProject(int projectNumber, ScrText scrText)
		{
		}

		public void BeginCell(VerseRef vref)
		{
			// The record joins the list at once, and later Add calls change this same object.
			_currentRendering = new TermRendering { verseRef = vref.ToString() };
			_termRenderings.renderings.Add(_currentRendering);
		}

		public void EndCell()
		{
		}

		public void BeginCellHeader()
		{
		}

		public void EndCellHeader()
		{
		}

		public void AddVerseText(string verseText)
		{
			_currentRendering.text = verseText;
		}

		public void AddReadonlyRenderingStatus(string status)
		{
			_currentRendering.status = status;
		}

		public void AddEditableRenderingStatus(VerseRef vref, string className)
		{
			var status = "missing";
			// Any class name other than "undeny" leaves the status as "missing".
			if (className == "undeny")
			{
				status = "denied";
			}
			_currentRendering.status = status;
		}

		public void AddLink(VerseRef verseref)
		{
		}

		public void AddEditLink(VerseRef verseref)
		{
		}

		public string ToOutputString()
		{
			return Newtonsoft.Json.Linq.JObject.FromObject(_termRenderings).ToString();
		}

		private TermRenderings _termRenderings;
		private TermRendering _currentRendering;
	}
}
