/*
 * Builds the localized texts shown for quotation-mark checks. ContinuerLevel maps a continuer
 * level to a trace label. Text maps a message id plus a loosely typed details array to an
 * InventoryMessage, which pairs the text with a MessageId. Error messages get specific ids, while
 * trace messages use MessageId.None. In several cases, details that don't match the expected shape
 * end in an ArgumentException. CoalesceEquivalentQuoteTypes adjusts a set of quote types in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Checking;
using PtxUtils;
using SIL.Extensions;
using GlyssenCharacters;
using System.Diagnostics.CodeAnalysis;

namespace Paratext.Checks
{
	public class QuoteMessages
	{
		public enum ContinuerLevels
		{
			TopLevel,
			Inner,
			InnerInner
		}

		#region Message methods

		/// <summary>
		/// Any value outside the three defined levels, for example a cast integer, yields an empty
		/// string.
		/// </summary>
		public static string ContinuerLevel(ContinuerLevels level)
		{
			switch (level)
			{
				case ContinuerLevels.TopLevel:
					return NetLoc.Localizer.Str("..... First-level quote continuer");
				case ContinuerLevels.Inner:
					return NetLoc.Localizer.Str("..... Second-level quote continuer");
				case ContinuerLevels.InnerInner:
					return NetLoc.Localizer.Str("..... Third-level quote continuer");
			}
			return "";
		}

		#endregion

		#region Message Text method

		public enum Msg
		{
			NoOpener,
			NoCloser,
			NoCloserForAlternate,
			QuoteOpenTooLong,
			NoContinuer,
			NoContinuerOrNotClosed,
			WrongUseOfClosingQuote,
			Opened,
			QuoteMissing,
			QuoteOrQuoteQuoteMissing,
			AlternateQuoteRequired,
			PrimaryQuoteRequired,
			UnexpectedQuote,
			MissingExpectedQuote,
			Trace_InnerInnerCloser,
			Trace_InnerCloser,
			Trace_Closer,
			Trace_InnerInnerOpener,
			Trace_InnerOpener,
			Trace_Opener,
			Trace_InnerCloser_StillOpen,
			Trace_Closer_StillOpen,
			Trace_InnerInnerCloser_NotOpen,
			Trace_InnerCloser_NotOpen,
			Trace_Closer_NotOpen,
			Trace_InnerInnerOpener_AlreadyOpen,
			Trace_InnerOpener_AlreadyOpen,
			Trace_Opener_AlreadyOpen,
			Trace_InnerOpener_NotOpen,
			Trace_InnerInnerOpener_NotOpen,
		}

		/// <summary>
		/// Each case expects a specific shape of details. Cases that break out of the switch,
		/// instead of returning, reach the ArgumentException at the end. These are NoOpener,
		/// NoCloserForAlternate, NoContinuer, NoContinuerOrNotClosed, WrongUseOfClosingQuote,
		/// AlternateQuoteRequired and PrimaryQuoteRequired when their details don't fit.
		/// </summary>
		[SuppressMessage("ReSharper", "LocalizableElement")]
		public static InventoryMessage Text(Msg id, params Object[] details)
		{
			string msg = "";
			switch (id)
			{
				case Msg.WrongUseOfClosingQuote:
					// details[0] is cast to string, so a non-string first element throws
					// InvalidCastException rather than reaching the ArgumentException.
					if (details != null && details.Length >= 1)
					{
						var q = StringUtils.ToHexString(((string)details[0])).Trim();
						return new InventoryMessage(String.Format(NetLoc.Localizer.Str("Closing quote [ {0} ] found as a word medial character. Sometimes caused when a closing quote is incorrectly used as an apostrophe"), q),
							MessageId.Quot_WordMedialCloser
							);
					}
					break;
				// <note> => problems often resolved by adding a continuer
				case Msg.NoOpener:
					// Needs exactly two details: a bool and a quote. The quote is either a
					// QuotationMarkToken, whose text is read from Tts.Text, or a plain string.
					// True selects the wording that also mentions an apostrophe. A first element
					// that is not a bool, or a quote of neither type, falls through to the
					// exception.
					if (details != null && details.Length == 2)
					{
						var isContinuerQuote = details[0] is bool;
						if (isContinuerQuote)
						{
							var isContinuerQuoteArg = (bool) details[0];
							var quote = (details[1] as QuotationMarkToken)?.Tts.Text ?? details[1] as string;
							if (quote != null)
							{
								return new InventoryMessage(String.Format(isContinuerQuoteArg ? NetLoc.Localizer.Str("Closing quote [ {0} ] found without matching opening. Caused by a missing opening quote, a missing continuer, a closing quote mark used as an apostrophe, or incorrectly defined continuer rules") : NetLoc.Localizer.Str("Closing quote [ {0} ] found without matching opening. Caused by a missing opening quote, a missing continuer, or incorrectly defined continuer rules"), StringUtils.ToHexString(quote)),
									MessageId.Quot_CloserUnexpected);
							}
						}
					}
					break;
				case Msg.NoCloser:
					return new InventoryMessage(NetLoc.Localizer.Str("Opening quote mark found without matching closing quote mark"),
						MessageId.Quot_OpenerUnexpected);
				case Msg.NoCloserForAlternate:
					// Needs exactly three details: an int level and two strings. Only levels 1 to
					// 3 set a format, so any other level leaves fmt empty and produces an empty
					// message text.
					if (details != null && details.Length == 3 && details[0] is int && details[1] is string)
					{
						string fmt = "";
						switch ((int)details[0])
						{
							case 1:
								fmt = NetLoc.Localizer.Str("A first-level primary quote [ {0} ] opened, but first-level alternate quote [ {1} ] already open");
								break;
							case 2:
								fmt = NetLoc.Localizer.Str("A second-level primary quote [ {0} ] opened, but second-level alternate quote [ {1} ] already open");
								break;
							case 3:
								fmt = NetLoc.Localizer.Str("A third-level primary quote [ {0} ] opened, but third-level alternate quote [ {1} ] already open");
								break;
						}
						var openQuot = StringUtils.ToHexString((string)details[1]).Trim();
						var altQuot = StringUtils.ToHexString((string)details[2]).Trim();
						return new InventoryMessage(String.Format(fmt, openQuot, altQuot),
							MessageId.Quot_OpenAfterAlternate );
					}
					break;
				case Msg.QuoteOpenTooLong:
					// Never reaches the exception. A single string detail is treated as the verse
					// and inserted into the text, and any other details give the generic
					// in-this-verse message.
					if (details != null && details.Length == 1 && details[0] is string)
					{
						return new InventoryMessage(String.Format(NetLoc.Localizer.Str("Closing quote mark is possibly missing before verse {0}"), details[0]),
							MessageId.Quot_VerseUnexpected);
					}
					return new InventoryMessage(NetLoc.Localizer.Str("Closing quote mark is possibly missing in this verse"),
						MessageId.Quot_VerseUnexpected);
				case Msg.NoContinuerOrNotClosed:
					if (details != null && details.Length >= 1)
					{
						// Every detail must be a string. They are joined with spaces inside the
						// brackets, so ("A", "B") gives "[A B]". One non-string detail makes the
						// case fall through to the exception.
						if (!details.Any(d => !(d is String)))
							return new InventoryMessage(String.Format(NetLoc.Localizer.Str("Expected continuers [{0}] are missing OR quote not closed; see preceding message"),
						  String.Join(" ", details)),
						  MessageId.Quot_ContinuerMissingOrNotClosed);
					}
					break;
				case Msg.NoContinuer:
					if (details != null && details.Length >= 1)
					{
						// Same shape as NoContinuerOrNotClosed, but the wording says only that the
						// continuers are missing.
						if (!details.Any(d => !(d is String)))
							return new InventoryMessage(String.Format(NetLoc.Localizer.Str("Expected continuers [{0}] are missing; see preceding message"),
							String.Join(" ", details)),
							MessageId.Quot_ContinuerMissing);
					}
					break;
				case Msg.Opened:
					return new InventoryMessage(NetLoc.Localizer.Str("Quote opened; see following message for error"),
						MessageId.Quot_OpenedError);
				case Msg.QuoteMissing:
					return new InventoryMessage(NetLoc.Localizer.Str("Second-level quote mark found without a preceding first-level quote"),
						MessageId.Quot_Level2Unexpected);
				case Msg.QuoteOrQuoteQuoteMissing:
					return new InventoryMessage(NetLoc.Localizer.Str("Third-level quote mark found without a preceding second-level quote"),
						MessageId.Quot_Level3Unexpected);
				// Needs at least three details. A null or empty third detail selects the wording
				// in which no closing mark was expected. The primary marks are converted with
				// StringUtils.ToHexString, while the alternate mark is inserted as given.
				case Msg.AlternateQuoteRequired:
					if (details != null && details.Length >= 3)
					{
						var altQuot = details[0].ToString();
						var primQuot = StringUtils.ToHexString(details[1].ToString());
						var primQuot2 = details[2] == null || string.IsNullOrEmpty(details[2].ToString()) ? null : StringUtils.ToHexString(details[2].ToString());
						if (primQuot2 == null)
							return new InventoryMessage(String.Format(NetLoc.Localizer.Str("Quote opened with alternate quote mark [{0}]. No closing quote mark expected, but normal closing quote mark [{1}] found"),
							  altQuot,
							  primQuot),
							  MessageId.Quot_PrimQuotMarkFoundButAltExpected);
						else
							return new InventoryMessage(String.Format(NetLoc.Localizer.Str("Quote opened with alternate quote mark [{0}]. Expected closing alternate quote mark [{2}], but normal closing quote mark [{1}] found"),
							  altQuot,
							  primQuot,
							  primQuot2),
							  MessageId.Quot_PrimQuotMarkFoundButAltExpected);
					}
					break;
				case Msg.PrimaryQuoteRequired:
					if (details != null && details.Length >= 2)
					{
						// Both details go into the format as given, with no hex conversion; extra
						// details are ignored.
						var altQuot = details[0]; var primQuot = details[1];
						return new InventoryMessage(String.Format(NetLoc.Localizer.Str("Alternate quote mark [{0}] found when normal quote mark [{1}] expected"),
						  altQuot,
						  primQuot),
						  MessageId.Quot_AltQuotMarkFoundButPrimExpected);
					}
					break;
				case Msg.UnexpectedQuote:
					// Any details are joined with " / " into the text, e.g. ("x", "y") gives "[x /
					// y]". Null or empty details give the plain message, so this case always
					// returns.
					msg = details != null && details.Any()
						? String.Format(NetLoc.Localizer.Str("Quote mark was found where it should not occur [{0}]"), String.Join(" / ", details))
						: NetLoc.Localizer.Str("Unexpected quote mark found");
					return new InventoryMessage(msg, MessageId.Quot_UnexpectedQuote);
				case Msg.MissingExpectedQuote:
					msg = details != null && details.Any()
						? String.Format(NetLoc.Localizer.Str("Quote mark is missing [{0}]"), String.Join(" / ", details))
						: NetLoc.Localizer.Str("Quote mark is missing");
					return new InventoryMessage(msg, MessageId.Quot_MissingExpectedQuote);
				// The trace messages that follow ignore details and always carry MessageId.None,
				// unlike the error messages above.
				case Msg.Trace_InnerInnerCloser:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Third-level quote closed"), MessageId.None);
				case Msg.Trace_InnerCloser:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Second-level quote closed"), MessageId.None);
				case Msg.Trace_Closer:
					return new InventoryMessage(NetLoc.Localizer.Str("..... First-level quote closed"), MessageId.None);
				case Msg.Trace_InnerInnerOpener:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Third-level quote opened"), MessageId.None);
				case Msg.Trace_InnerOpener:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Second-level quote opened"), MessageId.None);
				case Msg.Trace_Opener:
					return new InventoryMessage(NetLoc.Localizer.Str("..... First-level quote opened"), MessageId.None);
				case Msg.Trace_InnerCloser_StillOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Second-level quote closed, but third-level quote still open"), MessageId.None);
				case Msg.Trace_Closer_StillOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... First-level quote closed, but second-level quote still open"), MessageId.None);
				case Msg.Trace_InnerInnerCloser_NotOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Third-level quote closed without an opening third-level quote mark"), MessageId.None);
				case Msg.Trace_InnerCloser_NotOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Second-level quote closed without an opening second-level quote mark"), MessageId.None);
				case Msg.Trace_Closer_NotOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... First-level quote closed without an opening first-level quote mark"), MessageId.None);
				case Msg.Trace_InnerInnerOpener_AlreadyOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Third-level quote opened, but third-level quote already open"), MessageId.None);
				case Msg.Trace_InnerOpener_AlreadyOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Second-level quote opened, but second-level quote already open"), MessageId.None);
				case Msg.Trace_Opener_AlreadyOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... First-level quote opened, but first-level quote already open"), MessageId.None);
				case Msg.Trace_InnerOpener_NotOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Second-level quote opened, but no first-level quote open"), MessageId.None);
				case Msg.Trace_InnerInnerOpener_NotOpen:
					return new InventoryMessage(NetLoc.Localizer.Str("..... Third-level quote opened, but no second-level quote open"), MessageId.None);

			}
			// Reached by an id with no case, or by a case whose details did not match its expected
			// shape.
			throw new ArgumentException("Unhandled message " + id);
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Mutates the given set so that InnerAlternate is counted as Inner. If both were present,
		/// the set keeps a single Inner, because a HashSet holds no duplicates.
		/// </summary>
		internal static void CoalesceEquivalentQuoteTypes(HashSet<QuoteType> qtSet)
		{
			if (qtSet.Contains(QuoteType.InnerAlternate))
			{
				qtSet.Remove(QuoteType.InnerAlternate);
				qtSet.Add(QuoteType.Inner);
			}
		}

		#endregion

	}
}
