using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Paratext.Data.ProjectComments
{
	/// <summary>A tag that notes can have: its name, icon (a tag icon's name) and icon colour, a template for its notes' text, and whether only a note's creator may resolve it.</summary>
	public class CommentTag
	{
		public int Id;
		public string Name;
		public string Icon;
		public string IconColor;
		public string Template;
		public bool CreatorResolve;
	}

	/// <summary>
	/// A project's note tags, kept in its CommentTags.xml (a Tag element for each: Id, Name, Icon, IconColor, Template, CreatorResolve);
	/// a project without the file has one tag, "To do".
	/// </summary>
	public class CommentTags
	{
		public const string FileName = "CommentTags.xml";
		/// <summary>The tag id that conflict notes have.</summary>
		public const int ConflictTagId = -1;
		/// <summary>The tag id that spelling notes have.</summary>
		public const int SpellingTagId = -2;
		/// <summary>The tag id that biblical term notes have.</summary>
		public const int BiblicalTermTagId = -3;
		/// <summary>
		/// Kept so that Save writes to the same project it was read from.
		/// </summary>
		private readonly ScrText _scrText;

		private CommentTags(ScrText scrText, List<CommentTag> tags)
		{
			_scrText = scrText;
			Tags = tags;
		}

		public List<CommentTag> Tags { get; }

		/// <summary>The tags of a project, read from its file.</summary>
		public static CommentTags Get(ScrText scrText)
		{
			// A project without the file gets one "To do" tag of id 1. That tag isn't written
			// until Save is called.
			if (!scrText.FileManager.Exists(FileName))
				return new CommentTags(scrText, new List<CommentTag> { new CommentTag { Id = 1, Name = "To do", Icon = "flag", IconColor = "", Template = "" } });
			// Id is required: a Tag without it, or with a non-integer Id, makes the cast throw.
			// The other attributes default to "" or false.
			return new CommentTags(scrText, XElement.Parse(scrText.FileManager.ReadAllText(FileName)).Elements("Tag").Select(tag => new CommentTag
			{
				Id = (int)tag.Attribute("Id"),
				Name = (string)tag.Attribute("Name") ?? "",
				Icon = (string)tag.Attribute("Icon") ?? "",
				IconColor = (string)tag.Attribute("IconColor") ?? "",
				Template = (string)tag.Attribute("Template") ?? "",
				CreatorResolve = (bool?)tag.Attribute("CreatorResolve") ?? false,
			}).ToList());
		}

		/// <summary>The tag with this id, or null.</summary>
		public CommentTag Get(int id) => Tags.FirstOrDefault(tag => tag.Id == id);

		/// <summary>Writes the tags to the project's file.</summary>
		public void Save()
		{
			// Every attribute is written, with nulls as "", so Get reads the same values back. A
			// resource's file manager throws here.
			_scrText.FileManager.WriteAllText(FileName, new XElement("CommentTags", Tags.Select(tag => new XElement("Tag", new XAttribute("Id", tag.Id),
				new XAttribute("Name", tag.Name ?? ""), new XAttribute("Icon", tag.Icon ?? ""), new XAttribute("IconColor", tag.IconColor ?? ""),
				new XAttribute("Template", tag.Template ?? ""), new XAttribute("CreatorResolve", tag.CreatorResolve)))).ToString());
		}
	}
}
