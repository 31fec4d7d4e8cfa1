using System;
using System.Collections.Generic;
using System.Linq;

namespace NetLoc
{
	/// <summary>
	/// Translates the user-interface strings. Strings are looked up by their English source text; a string with no
	/// translation stays in English. Subclasses load a localization file and hand its table to <see cref="SetStrings"/>.
	/// </summary>
	public class Localizer
	{
		private static Localizer _default = new Localizer();
		private Dictionary<string, string> _strings = new Dictionary<string, string>();

		/// <summary>The localizer in use; setting null returns to English.</summary>
		public static Localizer Default
		{
			get => _default;
			set
			{
				// A plain Localizer has an empty table, so every string comes back as its English
				// source. Every registered updater then reruns for the new localizer.
				_default = value ?? new Localizer();
				_updaters.ForEach(u => u.Update(_default));
			}
		}

		/// <summary>The localized form of <paramref name="source"/>, or <paramref name="source"/> itself when there is none.</summary>
		public static string Str(string source)
		{
			return Default.Localize(source);
		}

		/// <summary>The item of the language (or of a language it is a variant of, "en" for "en-GB"), else of English, else the first.</summary>
		public static T GetBestLocalization<T>(IEnumerable<T> localizations, string languageId, Func<T, string> languageOf)
		{
			List<T> items = localizations?.ToList() ?? new List<T>();
			string language = (languageId ?? "").Split('-')[0];
			// For "pt-BR" the candidates are items for "pt-BR", then "pt", then "en", then any
			// item. Only the first is taken, so repeats do no harm. With no items the result is
			// default(T).
			return items.Where(item => languageOf(item) == languageId).Concat(items.Where(item => languageOf(item) == language))
				.Concat(items.Where(item => languageOf(item) == "en")).Concat(items).FirstOrDefault();
		}

		public string Localize(string source)
		{
			// An empty translation counts as none, so the text stays in English.
			if (source != null && _strings.TryGetValue(source, out string localized) && !string.IsNullOrEmpty(localized))
				return localized;
			return source;
		}

		/// <summary>Sets the lookup table from English source strings to their localized forms.</summary>
		protected void SetStrings(IDictionary<string, string> strings)
		{
			// The table is copied, so later changes to the caller's dictionary don't reach it.
			_strings = new Dictionary<string, string>(strings);
		}

		/// <summary>
		/// The list is static, so updaters registered on any instance rerun whenever Default
		/// changes.
		/// </summary>
		private static readonly List<SimpleLocUpdater> _updaters = new List<SimpleLocUpdater>();

		/// <summary>Runs an updater of localized strings now and again whenever another localizer comes in use.</summary>
		public void RegisterAndUpdateLocUpdater(SimpleLocUpdater updater)
		{
			_updaters.Add(updater);
			// This first update uses this instance, which need not be Default.
			updater.Update(this);
		}
	}

	/// <summary>Makes again what holds localized strings, when the strings change.</summary>
	public class SimpleLocUpdater
	{
		private readonly System.Action<Localizer> _update;

		public SimpleLocUpdater(System.Action<Localizer> update)
		{
			_update = update;
		}

		public void Update(Localizer localizer) => _update(localizer);
	}
}
