using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Data;
using Paratext.Data.CMS;
using Paratext.Data.Checking;
using PtxUtils;

namespace Paratext.Checks
{
	/// <summary>A basic check: what it is called, which of a book's data it reads, and how it runs on a book.</summary>
	public abstract class ScriptureCheckBase
	{
		/// <summary>
		/// The check's type: its name is the check's name, and its errors are recorded under it.
		/// </summary>
		public abstract Enum<CheckType> Type { get; }

		public abstract CheckDataFormat NeededFormat { get; }

		/// <summary>The setting that keeps whether the check is chosen.</summary>
		public virtual string CheckMarkSettingsKey => "Check_" + CheckName;

		/// <summary>The check's name (its type's).</summary>
		public virtual string CheckName => Type.ToString();

		/// <summary>
		/// The source may be null, as InventoryColumnHeader passes, so an override must not rely on
		/// it.
		/// </summary>
		public virtual string GetLocalizedCheckName(ChecksDataSource source) => Localizer.Str(CheckName);

		/// <summary>False when the project lacks settings the check needs to give right results.</summary>
		public virtual bool SetupComplete => true;

		/// <summary>Where the user sets what the check needs.</summary>
		public virtual string LocalizedSetupCommand => Localizer.Str("'Project > Project settings'");

		/// <summary>Does any processing necessary at the beginning of a check run.</summary>
		public abstract void Initialize(ChecksDataSource source);

		/// <summary>Checks the book whose data the source holds, recording each error found.</summary>
		public abstract void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError);

		/// <summary>
		/// Records the error under this check's Type, so a check never passes its own type.
		/// </summary>
		protected void Record(IRecordCheckError recordError, ITextToken token, int offset, int length, string message, Enum<MessageId> messageId) =>
			recordError.RecordError(token, offset, length, Type, message, messageId);

		/// <summary>True when the text's <paramref name="length"/> characters from <paramref name="offset"/> stand between two word-forming characters.</summary>
		protected static bool IsInsideWord(CharacterCategorizer categorizer, string text, int offset, int length) => offset > 0 && offset + length < text.Length &&
			categorizer.IsWordFormingCharacter(text[offset - 1]) && categorizer.IsWordFormingCharacter(text[offset + length]);
	}

	/// <summary>
	/// A check of the items of an inventory (characters, punctuation...): an item is right when the project's valid items list
	/// it (its parameter: items separated by spaces) or it is always valid, and not when its invalid items list it.
	/// </summary>
	public abstract class ScriptureInventoryBase : ScriptureCheckBase
	{
		protected ChecksDataSource checksDataSource;
		HashSet<string> validItems, invalidItems, alwaysValidItems;

		/// <summary>
		/// Must run before IsValid or SetupComplete can be used, because the item sets stay null
		/// until then.
		/// </summary>
		public override void Initialize(ChecksDataSource source)
		{
			checksDataSource = source;
			validItems = Items(ValidItemsParameterName);
			invalidItems = Items(InvalidItemsParameterName);
			alwaysValidItems = new HashSet<string>(AlwaysValidItems);
		}

		/// <summary>
		/// A null separator splits on any white space. The placeholder then turns back into a
		/// space, so an item may hold one: "x", the placeholder and "y" give the item "x y".
		/// </summary>
		HashSet<string> Items(string parameter) => new HashSet<string>(checksDataSource.GetParameterValue(parameter)
			.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(item => item.Replace(Common.EmptyValuePlaceholder, ' ')));

		/// <summary>Complete once the project lists its valid items.</summary>
		public override bool SetupComplete => validItems != null && validItems.Count > 0;

		/// <summary>
		/// The invalid list wins over both other lists. An item that no list names is not valid.
		/// </summary>
		protected bool IsValid(string item) => !invalidItems.Contains(item) && (validItems.Contains(item) || alwaysValidItems.Contains(item));

		/// <summary>The items of the tokens' text, where they stand.</summary>
		public List<TextTokenSubstring> GetReferences(IEnumerable<ITextToken> tokens) => GetReferencesInternal(tokens, "");

		/// <summary>The items of the tokens' text (only those that are <paramref name="desiredKey"/> unless it is "").</summary>
		protected abstract List<TextTokenSubstring> GetReferencesInternal(IEnumerable<ITextToken> tokens, string desiredKey);

		/// <summary>The options of the inventory, or null.</summary>
		public virtual List<CMSOption> InventoryOptions => null;

		/// <summary>
		/// Passes a null source, which GetLocalizedCheckName must accept.
		/// </summary>
		public virtual string InventoryColumnHeader => GetLocalizedCheckName(null);

		protected abstract string ValidItemsParameterName { get; }

		protected abstract string InvalidItemsParameterName { get; }

		public virtual bool ReloadProjectWhenInventoryItemsSaved => false;

		public virtual IEnumerable<string> AlwaysValidItems => Enumerable.Empty<string>();
	}

	/// <summary>A piece of a token's text.</summary>
	public class TextTokenSubstring
	{
		public TextTokenSubstring(ITextToken token, int offset, int length)
		{
			Token = token;
			Offset = offset;
			Length = length;
		}

		public ITextToken Token { get; }

		public int Offset { get; }

		public int Length { get; }

		/// <summary>
		/// Throws when Offset plus Length runs past the token's text.
		/// </summary>
		public string Text => Token.Text.Substring(Offset, Length);

		/// <summary>The piece as an inventory lists it.</summary>
		public string InventoryText => Text;
	}

	/// <summary>A check's message and its id.</summary>
	public class InventoryMessage
	{
		public InventoryMessage(string message, Enum<MessageId> messageId)
		{
			Message = message;
			MessageId = messageId;
		}

		public string Message { get; }

		public Enum<MessageId> MessageId { get; }
	}

	/// <summary>A check can't run without settings the project doesn't have.</summary>
	public class RequiredCheckSettingsMissingException : Exception
	{
		public RequiredCheckSettingsMissingException(string message)
			: base(message)
		{
		}
	}
}
