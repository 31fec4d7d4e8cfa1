using System;
using System.Collections.Generic;

namespace PTLite.Droid
{
	/// <summary>The removable media listed in /proc/mounts.</summary>
	public class ProcMountsParser
	{
		public ProcMountsParser(string mountsFile)
		{
		}

		public IEnumerable<ProcMountLine> WriteableSDCards => throw new NotImplementedException("J34");

		public IEnumerable<ProcMountLine> WriteableUsbDrives => throw new NotImplementedException("J34");
	}

	public class ProcMountLine
	{
		public string MountPoint { get; set; }
	}
}
