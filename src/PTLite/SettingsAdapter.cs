/*
 * Wraps a list of GlobalOption entries so settings can be read and written by key, either as raw
 * strings through Value or as booleans through Bool. Both indexers hold the same list instance
 * passed to the constructor, so a write through one is seen by the other and by anything else
 * holding that list. The constants are the keys looked up.
 */
using System.Collections.Generic;
using PTLite.jsonInterops;

namespace PTLite
{
    public class SettingsAdapter
    {


        public const string SRServerKey = "S/R server";

        public const string DisableSynchronizeVersesKey = "Disable Synchronize verses";
        public const string IndependantWorkspaceNavigation = "Independant Workspace Navigation";

        public const string AutoHideToolbars = "Auto Hide Toolbars";
        public const string AllowInternetKey = "Allow Internet";
        public const string InterfaceLanguage = "Interface language";
        public const string AutoCorrect = "AutoCorrect";
        public const string Navigation = "Navigation";
        public const string EditBehaviour = "Edit Behaviour";
        public const string AppToolbarPlacement = "App Toolbar Placement";

        public const string DarkMode = "Dark Mode Behaviour";
        public const string LayoutMode = "Layout Profile";

        public const string FontScale = "Font Scale";

        public const string AllProjectsReadOnly = "All Projects ReadOnly";
        public const string AltKeyBehaviour = "AltKey Behaviour";

        public SettingsAdapter(List<GlobalOption> rawSettings)
        {
			Value = new ValueIndexer(rawSettings);
			Bool = new BoolIndexer(rawSettings);
        }
		public ValueIndexer Value { get; }
		public BoolIndexer Bool { get; }

		public class BoolIndexer
		{
			private readonly List<GlobalOption> _rawSettings;
			public BoolIndexer(List<GlobalOption> rawSettings)
			{
				_rawSettings = rawSettings;
			}
			/// <summary>
			/// Returns the first entry whose key matches. A missing key reads as false, while a
			/// present value that bool.TryParse rejects, such as "yes" or null, throws
			/// ArgumentException.
			/// </summary>
			public bool this[string str]
			{
				get
				{
					foreach (GlobalOption op in _rawSettings)
					{
						if (op.key == str)
						{
							if (bool.TryParse(op.currentValue, out bool boolValue))
							{
								return boolValue;
							}
							else
							{
								throw new System.ArgumentException(nameof(str) + "settings is not a bool");
							}
						}
					}
					return false;
				}
				set
				{
					foreach (GlobalOption op in _rawSettings)
					{
						if (op.key == str)
						{
							// Writes "True" or "False", which TryParse reads back. Every entry
							// with the key is updated, and an absent key is not added.
							op.currentValue = (value) ? true.ToString() : false.ToString();
						}
					}
				}
			}

		}
		public class ValueIndexer
		{
			private readonly List<GlobalOption> _rawSettings;
			public ValueIndexer(List<GlobalOption> rawSettings)
			{
				_rawSettings = rawSettings;
			}
			public string this[string str]
			{
				get
				{
					foreach (GlobalOption op in _rawSettings)
					{
						if (op.key == str)
						{
							return op.currentValue;
						}
					}
					// Null is returned both for an absent key and for an entry whose stored value
					// is null.
					return null;
				}
				set
				{
					foreach (GlobalOption op in _rawSettings)
					{
						if (op.key == str)
						{
							// Assigns to every matching entry; as with Bool, a key not in the list
							// is not added.
							op.currentValue = value;
						}
					}
				}
			}
		}
	}

	
}
