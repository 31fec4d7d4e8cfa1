/*
 * Declares chapter states as combinable flags; Selected | Flagged equals 5.
 */
using System;

namespace Paratext.ProjectProgress
{
	[Flags]
	public enum ChapterStatus { Selected = 1, Unselected = 2, Flagged = 4, Disabled = 8 };
}
