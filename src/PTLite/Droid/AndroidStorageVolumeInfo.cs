/*
 * Holds one storage volume as reported by AndroidStorageVolume and guesses whether it is an SD
 * card or USB media. It does this with case-insensitive substring searches of the volume's
 * toString description. ToString puts every field on one line for the trace log.
 */
namespace PTLite.Droid;

/// <summary>
/// Part of AndroidStorageVolume
/// </summary>
public class AndroidStorageVolumeInfo
{
	public AndroidStorageVolumeInfo(string uuid, string path, bool primary, bool emulated, bool removable,
		string description)
	{
		UUID = uuid;
		Path = path;
		Primary = primary;
		Emulated = emulated;
		Removable = removable;
		Description = description;
	}
	public string UUID { get; }
	public string Path { get; }
	public bool Primary  { get; }
	public bool Emulated  { get; }
	public bool Removable  { get; }
	public string Description  { get; }

	/// <summary>
	/// The checks run in order and the first match wins, so "mSubSystem=sd" is true at the first
	/// test. The last test accepts any "sd" only when "usb" is absent. The two properties are
	/// checked on their own, so a description holding both "sdcard" and "usb" makes both true.
	/// </summary>
	public bool IsSdCard 
	{
		get
		{
			if (Description.ToLowerInvariant().Contains("mSubSystem=sd".ToLowerInvariant()))
			{
				return true;
			}
			if (Description.ToLowerInvariant().Contains("sdCard".ToLowerInvariant()))
			{
				return true;
			}
			if (Description.ToLowerInvariant().Contains("sd Card".ToLowerInvariant()))
			{
				return true;
			}
			if (Description.ToLowerInvariant().Contains("sd".ToLowerInvariant())
			    && !Description.ToLowerInvariant().Contains("usb".ToLowerInvariant()))
			{
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// True whenever "usb" appears anywhere in the description, in any letter case.
	/// </summary>
	public bool IsUsb
	{
		get
		{
			if (Description.ToLowerInvariant().Contains("mSubSystem=usb".ToLowerInvariant()))
			{
				return true;
			}
			if (Description.ToLowerInvariant().Contains("usb".ToLowerInvariant()))
			{
				return true;
			}
			return false;
		}
	}
	
	public override string ToString()
	{
		return $"uuid:{UUID} path:{Path} primary:{Primary} emulated:{Emulated} removable:{Removable} : {Description}";
	}
}
