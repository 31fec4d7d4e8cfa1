using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.Languages;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.StudyBible;
using Paratext.Data.CMS;
using PtxUtils;
using SIL.Scripture;
using System.Diagnostics;

namespace Paratext.Checks
{
	public class ChecksDataSource
	{
		public const string AdvancedViewParameterName = "AdvancedView";
		public const string CharacterAdvancedViewParameterName = "CharacterAdvancedView";

		public const string MarkersAdvancedViewParameterName = "MarkerAdvancedView";
		public const string SentenceFinalAdvancedViewParameterName = "SentenceFinalAdvancedView";
		protected List<UsfmToken> usfmTokens;
		protected List<ParatextTextToken> textTokens;
		protected string bookUsfm;
		protected readonly ScrText scrText;
		protected int bookNum;

		public ChecksDataSource(ScrText _ScriptureText)
		{
			// The readonly field may be replaced once below, so every later accessor and
			// SelectedPassageSet work through the merged study Bible text rather than the one
			// passed in.
			this.scrText = _ScriptureText;

			//if this is a study Bible, point to the corresponding base Scripture
			if (scrText.Settings.IsStudyBibleAdditions)
				scrText = new MergedStudyBible(scrText);

			// The settings ScrTexts should be allowed to be null (which will mean "all the books"); this is just for IronPython checks.
			this.SelectedPassageSet = new SelectedPassages(scrText.SettingsScrText.Settings.BooksPresentSet);
		}

		/// <summary>
		/// ScriptureText that this data source is based on
		/// </summary>
		[Obsolete("This was inappropriately made available to checks and is not recommended for use. To access settings, use the non-value-setting properties of this class.")]
		public ScrText ScrText
		{
			// Returns the merged study Bible text when the constructor wrapped it, not necessarily
			// the object passed in.
			get
			{
				return scrText;
			}
		}
		/// <summary>
		/// Selected Passages that we're checking against
		/// </summary>
		public SelectedPassages SelectedPassageSet { get; set; }

		/// <summary>
		/// Book Number
		/// </summary>
		public int BookNum
		{
			get
			{
				return bookNum;
			}
		}

		/// <summary>
		/// Return only SBA contents, used for 'Check SBA markup' dependacy.
		/// </summary>
		public bool SbaContentOnly { get; set; }

		/// <summary>
		/// For the three styleParams keys, spaces in the stored value are read back as the
		/// placeholder, and SetParameterValue maps them back. Both directions must stay in step. A
		/// missing key gives "".
		/// </summary>
		public string GetParameterValue(string key)
		{
			// empty strings in in data are represented by '�' because SetSetting() or GetSettings can not store an empty parameter value.
			if (styleParams.Contains(key))
				return scrText.SettingsScrText.Settings.GetSetting(key, "").Replace(' ', Common.EmptyValuePlaceholder);
			return scrText.SettingsScrText.Settings.GetSetting(key, "");
		}

		/// <summary>
		/// This overload goes straight to GetSetting(setting), without the styleParams placeholder
		/// mapping.
		/// </summary>
		public string GetParameterValue(Setting setting)
		{
			return scrText.SettingsScrText.Settings.GetSetting(setting);
		}

		public void SetParameterValue(string key, string value)
		{
			// empty strings in are represented by '�' because SetSetting() or GetSettings can not store an empty parameter value.
			if (styleParams.Contains(key))
				scrText.SettingsScrText.Settings.SetSetting(key, value.Replace(Common.EmptyValuePlaceholder, ' '));
			else
				scrText.SettingsScrText.Settings.SetSetting(key, value);
		}

		private static readonly List<String> styleParams = new List<String> { "PoeticStyles", "IntroductionOutlineStyles", "ContinueAt" };

		public void SetParameterValue(Setting setting, string value)
		{
			// This goes through the string overload, so the placeholder mapping applies to
			// styleParams keys here too.
			SetParameterValue(setting.ToString(), value);
		}

		public LanguageCharacters LanguageCharacters
		{
			get
			{
				return scrText.SettingsScrText.Language.Characters;
			}
		}

		public ScrLanguage LanguageEngine
		{
			get
			{
				return scrText.SettingsScrText.Language;
			}
		}

		/// <summary>
		/// Show the combinations
		/// </summary>
		public bool ShowCombinations
		{
			get
			{
				// Only the exact string "True" counts. A missing or different value reads as
				// false.
				return scrText.SettingsScrText.Settings.GetSetting(ChecksDataSource.AdvancedViewParameterName, "") == "True";
			}
			set
			{
				scrText.SettingsScrText.Settings.SetSetting(ChecksDataSource.AdvancedViewParameterName, value ? "True" : "False");
			}
		}

		/// <summary>
		/// Show the combinations for markers
		/// </summary>
		public bool MarkerShowCombinations
		{
			get
			{
				return scrText.SettingsScrText.Settings.GetSetting(ChecksDataSource.MarkersAdvancedViewParameterName, "") == "True";
			}
			set
			{
				scrText.SettingsScrText.Settings.SetSetting(ChecksDataSource.MarkersAdvancedViewParameterName, value ? "True" : "False");
			}
		}

		/// <summary>
		/// Show the combinations for characters
		/// </summary>
		public bool CharacterShowCombinations
		{
			// Unlike the other view flags, any stored value other than exactly "False", including
			// none at all, reads as true.
			get
			{
				// TE-9931: Default to showing combinations if not otherwise specified.
				return scrText.SettingsScrText.Settings.GetSetting(ChecksDataSource.CharacterAdvancedViewParameterName, "") != "False";
			}
			set
			{
				scrText.SettingsScrText.Settings.SetSetting(ChecksDataSource.CharacterAdvancedViewParameterName, value ? "True" : "False");
			}
		}

		/// <summary>
		/// Show the sentence final advanced view
		/// </summary>
		public bool ShowSentenceFinalAdvanced
		{
			get
			{
				return scrText.SettingsScrText.Settings.GetSetting(ChecksDataSource.SentenceFinalAdvancedViewParameterName, "") == "True";
			}
			set
			{
				scrText.SettingsScrText.Settings.SetSetting(ChecksDataSource.SentenceFinalAdvancedViewParameterName, value ? "True" : "False");
			}
		}

		/// <summary>
		/// Save any changed data
		/// </summary>
		public virtual void Save()
		{
			scrText.Save();
		}

		/// <summary>
		/// Populate the data source from the current Scripture Data source
		/// </summary>
		public virtual void GetText(int bookNum, int chapterNum, CheckDataFormat neededFormat)
		{
			// Set before GenerateUsfmForSba runs, since that method selects additions by this
			// bookNum. BookNum and ReportFail also read it later.
			this.bookNum = bookNum;

			ScrText textRelevantToAdditions = this.scrText.GetJoinedText(bookNum);
			var verseRef = new VerseRef(bookNum, chapterNum, 0, textRelevantToAdditions.Settings.Versification);

			//this is only called so that we have some tokenized text (we can't get to the text in any other way).
			//does nothing to our underlying scrText data.

			//if this is a study Bible, get data from the actual att, generate usfm for the att
			if (scrText.Settings.IsStudyBibleAdditions && SbaContentOnly)
			{

				bookUsfm = GenerateUsfmForSba();
				// In this branch all three fields are always filled, whatever neededFormat asks
				// for. The tokens use the joined text's stylesheet, and text tokens that begin
				// with the empty-value placeholder are dropped.
				usfmTokens = UsfmToken.Tokenize(textRelevantToAdditions.ScrStylesheet(bookNum), bookUsfm, false);

				//rebuild the list of text tokens with the SBA data as our base
				textTokens = textRelevantToAdditions.Parser.GetTextTokens(verseRef, usfmTokens).Where(t => !StringUtils.StartsWith(t.Text, Common.EmptyValuePlaceholder)).ToList();
			}

			//normal case: get data from base Scripture
			else
			{
				// Only the requested formats are refreshed. A field that was not requested keeps
				// whatever an earlier call left in it.
				if ((neededFormat & CheckDataFormat.BookUsfm) != 0)
					bookUsfm = textRelevantToAdditions.Parser.GetBookUsfm(bookNum);

				// Usfm tokens are also fetched when only TextTokens is asked for, because
				// GetTextTokens below consumes them, so this must run first. The second argument
				// is true only for a positive chapterNum.
				if ((neededFormat & CheckDataFormat.TextTokens) != 0 || (neededFormat & CheckDataFormat.UsfmTokens) != 0)
					usfmTokens = textRelevantToAdditions.Parser.GetUsfmTokens(verseRef, chapterNum > 0, true);
				if ((neededFormat & CheckDataFormat.TextTokens) != 0)
					textTokens = textRelevantToAdditions.Parser.GetTextTokens(verseRef, usfmTokens);
			}
		}

		/// <summary>
		/// Usfm tokens for the verse requested from Scripture text or study Bible Additions text which ever is requested.
		/// </summary>
		public virtual List<UsfmToken> UsfmTokens
		{
			get
			{
				return usfmTokens;
			}
		}

		/// <summary>
		/// Text tokens for the verse requested from Scripture text or study Bible Additions text which ever is requested.
		/// </summary>
		public virtual IEnumerable<ITextToken> TextTokens
		{
			get
			{
				return textTokens;
			}
		}


		/// <summary>
		/// Get the Usfm text of the book that we have been asked to process
		/// </summary>
		public string BookUsfm
		{
			get
			{
				return bookUsfm;
			}
		}

		/// <summary>
		/// Script Text character categorizer
		/// </summary>
		public CharacterCategorizer CharacterCategorizer
		{
			get
			{
				return scrText.SettingsScrText.CharacterCategorizer;
			}
		}

		/// <summary>
		/// Set all the previously undefined parameters values
		/// </summary>
		/// <param name="CMSOptions">Default values are specified in the CMSOption Fields.</param>
		public void SetDefaultParameterValues(List<CMSOption> CMSOptions)
		{
			foreach (CMSOption p in CMSOptions)
			{
				var existingValue = scrText.SettingsScrText.Settings.GetSetting(p.Name, "");
				// Only empty settings get a default, and an empty default is never written. Values
				// that already exist are kept, so calling this again changes nothing.
				if (!string.IsNullOrEmpty(p.DefaultValue) && existingValue == "")
					scrText.SettingsScrText.Settings.SetSetting(p.Name, p.DefaultValue);
			}
		}

		// used to prevent a constant flood of usfm if many assertions and pre-conditions fail and/or complex panorama checks are run.
		private static bool failureAlreadyReported;
		/// <summary>
		/// Report an error in the script, delegating to the engine error reporting.
		/// </summary>
		/// <param name="message"></param>
		public void ReportFail(string message)
		{
			// The flag is static and never reset here, so only the first failure in the whole
			// process reaches Trace.Fail, whichever instance or book it comes from.
			if (failureAlreadyReported)
				return;

			failureAlreadyReported = true;

			// This appends the whole book's USFM from the joined text for the last bookNum set by
			// GetText, which is 0 until GetText has run.
			message += "\r\n" + scrText.GetJoinedText(bookNum).Parser.GetBookUsfm(bookNum);
			Trace.Fail(message);
		}

		#region Generating USFM from StudyBible Additions info: used by dependant 'Check SBA markup'

		/// <summary>
		/// Generate Usfm from Additions so we can use the same checks on this and catch SBA specific issues.
		/// </summary>
		/// <returns>Usfm for the entire book, including SBA additions in the context of the base book</returns>
		private string GenerateUsfmForSba()
		{
			//creating an object here loads all additions for the scrText's bookNum.
			var toolNoEdit = new UsfmModifier(scrText, scrText.StudyBibleOperations.GetSelectedAdditions(ca => ca.Attachment.BookNum == bookNum));

			toolNoEdit.ApplyDisconnectedItems = true;

			toolNoEdit.AddUsfm = true;
			toolNoEdit.AddSidebar = true;
			toolNoEdit.AddParagraph = true;
			toolNoEdit.HideParagraph = true;
			toolNoEdit.ReplaceParagraph = true;
			toolNoEdit.ForFindReplace = true;
			toolNoEdit.ReplaceBaseText = true;

			// The additions are applied on top of the base text's USFM for the book, not on top of
			// scrText's own text.
			string baseUsfm = scrText.Settings.TranslationInfo.BaseScrText.Parser.GetBookUsfm(bookNum);
			//in this mode, nothing is added or removed, no errors are thrown by the modifier

			return toolNoEdit.Apply(baseUsfm, bookNum, false);
		}
		#endregion
	}
}
