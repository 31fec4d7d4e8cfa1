using System;
using System.Collections.Generic;
using System.Xml;
using Paratext.Data;
using Paratext.Data.ProjectComments;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.ScriptureTextTreatment;
using Paratext.Data.StudyBible;
using PtxUtils;
using PtxUtils.Text;
using SIL.Scripture;

namespace Paratext.InternalShared.StudyBible
{
	/// <summary>
	/// The USFM, additions and book number are exposed through read-only properties. Only this
	/// class can assign them.
	/// </summary>
	public class StudyBibleAdditionInserter
	{
		/// <summary>
		/// The USFM that was set with the SetUsfm call.
		/// </summary>
		public string OriginalUsfm { get; private set; }

		/// <summary>
		/// The list of additions to be added in the USFM that is set with SetUsfm.
		/// </summary>
		public IEnumerable<UsfmModify> Additions { get; private set; }

		/// <summary>The book number of the USFM that was set in the SetUsfm call</summary>
		public int BookNum { get; private set; }

		public StudyBibleAdditionInserter(ScrText scrText, Func<string, XmlDocument> convertUsfmToUsx)
		{
		}
		public string AddAttachmentsToUsfm(string usfm, IEnumerable<UsfmModify> additions, int bookNum)
		{
			return null;
		}
	}
}
