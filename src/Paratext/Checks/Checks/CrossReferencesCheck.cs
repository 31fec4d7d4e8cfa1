/*
 * Validates cross references and parallel-passage references in a book's USFM tokens. Initialize
 * takes the project that holds the settings, refreshes its reference settings from the book text,
 * and then builds one scanner of each kind. Run sends the book through both scanners via
 * CrossReferencesManager. Its callbacks validate each reported reference and record any error at
 * an offset within the text. Initialize must precede Run and SetupComplete, since settings and the
 * scanners are only set there.
 */
using System.Collections.Generic;
using NetLoc;
using PtxUtils;
using Paratext.Checks.References;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.Find;
using Paratext.Data.ProjectSettingsAccess;
using SIL.Scripture;

namespace Paratext.Checks.Checks
{
	public class CrossReferencesCheck : ScriptureCheckBase
	{
		ScrText scrText;
		ParallelPassageReferenceScanner parallelPassageScanner;
		CrossReferenceScanner crossReferenceScanner;
		ProjectSettings settings;

		#region Overridden methods
		public override Enum<CheckType> Type
		{
			get { return CheckType.Reference; }
		}


		public override CheckDataFormat NeededFormat
		{
			get { return CheckDataFormat.UsfmTokens; }
		}


		public override string CheckMarkSettingsKey
		{
			get { return "Check_CrossReferences"; }
		}


		public override bool SetupComplete
		{
			get { return settings.ReferenceSettingsHaveBeenReviewed; }
		}


		public override string LocalizedSetupCommand
		{
			get { return Localizer.Str("'Project > Project settings > Scripture reference settings'"); }
		}


		/// <summary>Do any processing necessary at the beginning of a check run.</summary>
		public override void Initialize(ChecksDataSource source)
		{
			this.scrText = source.ScrText.SettingsScrText;
			settings = scrText.Settings;
			// The refresh happens before either scanner is constructed.
			scrText.BookNames.UpdateRefSettingsFromBookText();
			crossReferenceScanner = new CrossReferenceScanner(scrText);
			parallelPassageScanner = new ParallelPassageReferenceScanner(scrText);
		}


		/// <summary>Run this check.</summary>
		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			// Every book is checked by both scanners, cross references first.
			RunCheck(crossReferenceScanner, bookNum, source, recordError);
			RunCheck(parallelPassageScanner, bookNum, source, recordError);
		}
		#endregion

		private void RunCheck(CrossReferenceScanner crs, int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			CrossReferencesManager.ParseProjectXRefs(scrText, bookNum, crs, source.UsfmTokens,
				addOffsetForMoveToMethod: false,
				reportReference: (refOffset, xref, marker, standAloneXt, isFootnoteRef, inSidebar) =>
				{
					// The scanner is reset for each reported reference before it is validated.
					crs.StartNewReference();
					ReferenceError error;
					// Footnote references go to ValidateXoMarkerText, and standalone \xt text is
					// parsed with fixed scanner settings. All other references go to ValidateRef
					// with the marker and sidebar flag.
					if (isFootnoteRef)
						error = crs.ValidateXoMarkerText(xref, 0);
					else if (standAloneXt)
						error = crs.ParseXtMarkerText(xref, false, 0, marker, false, false, true,
							new CrossRefScannerSettings(true, true, true, false, null, null, null));
					else
						error = crs.ValidateRef(xref, marker, inSidebar);

					if (error != null)
						recordError.RecordError(crs.CurrentRef, error.ErrorText, refOffset + error.Offset, AddHashCharacterIfNeeded(error.ErrorMessage),
							Type, error.MessageID, VerseListItemType.Intra);
				});

		}


		private void RunCheck(ParallelPassageReferenceScanner pprs, int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			List<UsfmToken> tokens = source.UsfmTokens;
			CrossReferencesManager.ParseProjectParallelRefs(scrText, bookNum, pprs, tokens, false,
				reportReference: (refOffset, xref, marker) =>
				{
					var error = pprs.ValidateRef(xref, marker);

					if (error != null)
						recordError.RecordError(pprs.CurrentRef, error.ErrorText, refOffset + error.Offset, AddHashCharacterIfNeeded(error.ErrorMessage), 
							Type, error.MessageID, VerseListItemType.Intra);
				}, 
				reportGraftedReference: (ppRef, refOffset, refStr, errorMessage, messageId) =>
				{
					// Grafted-reference errors are recorded with their message as given, without
					// the hash prefix step.
					recordError.RecordError(ppRef, refStr, refOffset, errorMessage, Type, messageId, VerseListItemType.Intra);
				},
				combineAdjacentReferences: false);
		}

		static string AddHashCharacterIfNeeded(string errorMsg)
		{
			// A message gets a leading "#" unless it is null or empty, already starts with "#", or
			// contains "||". So "Bad ref" becomes "#Bad ref", while "#X" and "see ||x||" are
			// unchanged.
			return !string.IsNullOrEmpty(errorMsg) && errorMsg[0] != '#' && !errorMsg.Contains("||") ? "#" + errorMsg : errorMsg;
		}
	}
}
