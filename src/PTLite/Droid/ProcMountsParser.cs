using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PTLite.Droid
{
	/// <summary>
	/// The removable media listed in /proc/mounts (lines "DEVICE MOUNTPOINT TYPE OPTIONS 0 0"): vold's public volumes mounted
	/// read-write, an SD card on an MMC block device (major 179), a USB drive on a SCSI one (major 8).
	/// </summary>
	public class ProcMountsParser
	{
		readonly List<string[]> _mounts;

		public ProcMountsParser(string mountsFile)
		{
			// A missing file gives no mounts. Fields are split on runs of spaces or tabs, and
			// lines with fewer than four fields are dropped, so fields[0] to fields[3] always
			// exist.
			_mounts = (File.Exists(mountsFile) ? File.ReadAllLines(mountsFile) : new string[0])
				.Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				.Where(fields => fields.Length >= 4).ToList();
		}

		public IEnumerable<ProcMountLine> WriteableSDCards => Writeable("179");

		public IEnumerable<ProcMountLine> WriteableUsbDrives => Writeable("8");

		/// <summary>
		/// The trailing comma after the major keeps "8" from matching majors such as 80. "rw" must
		/// be a whole option, not part of another one.
		/// </summary>
		IEnumerable<ProcMountLine> Writeable(string major) => _mounts
			.Where(fields => fields[0].StartsWith("/dev/block/vold/public:" + major + ",") && fields[3].Split(',').Contains("rw"))
			.Select(fields => new ProcMountLine { MountPoint = fields[1] });
	}

	public class ProcMountLine
	{
		public string MountPoint { get; set; }
	}
}
