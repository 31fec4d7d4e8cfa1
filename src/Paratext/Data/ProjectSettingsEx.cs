/*
 * Reads a project's versification, falling back to English versification when reading it throws
 * ArgumentException.
 */
using SIL.Scripture;
using System;

namespace Paratext.Data
{
	public static class ProjectSettingsEx
	{
		public static ScrVers SafeVersification(this ProjectSettingsAccess.ProjectSettings settings)
		{
			try
			{
				return settings.Versification;
			}
			catch (ArgumentException)
			{
				return ScrVers.English;
			}
		}
	}
}
