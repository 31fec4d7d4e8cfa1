/*
 * Small JSON request and result shapes that pair a project name with one value, such as an enabled
 * flag, a thread id, a word, a phrase or a setting. Also holds the spelling suggestion, project
 * list and language records.
 */
using Newtonsoft.Json;
using PTLite.jsonInterops.Interlinearizer;
using PTLite.jsInterops;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops
{
	[Preserve(AllMembers = true)]
	public class ProjectAndEnabled
	{
		public string project;
		public bool enabled;
	}

	[Preserve(AllMembers = true)]
	public class ProjectAndValue
	{
		public string project;
		public string value;
	}

	[Preserve(AllMembers = true)]
	public class ProjectAndThreadId
	{
		public string project;
		public string threadId;
	}

	[Preserve(AllMembers = true)]
	public class ProjectAndWord
	{
		public string project;
		public string word;
	}

	/// <summary>
	/// Adds a limit to a project-and-word request; the field is an int, so an absent value
	/// deserializes as 0.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class SpellingSuggestionRequest : ProjectAndWord
	{
		public int limit;
	}

	public class SpellingSuggestionResult
	{
		public string word;
		public int count;
		public string spellingStatus;
	}

	[Preserve(AllMembers = true)]
	public class ProjectAndPhrase
	{
		public string project;
		public string phrase;
	}

	[Preserve(AllMembers = true)]
	public class Projects
	{
		public string[] projects;
	}
	[Preserve(AllMembers = true)]
	public class Language
	{
		public string id;
		public string displayName;
		public string iso6393Code;
	}
}
