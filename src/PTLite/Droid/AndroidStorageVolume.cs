/*
 * Lists the device's storage volumes by calling StorageManager and StorageVolume methods through
 * Java reflection, and splits Storage Access Framework tree URIs into a volume id and a path.
 * WritableMountedMedia copies each volume's state, uuid, path, primary, emulated and removable
 * flags and toString text into an AndroidStorageVolumeInfo, and logs it. It then yields only the
 * volumes whose state is "mounted". Because it is an iterator, none of the reflection runs until
 * enumeration starts. The URI helpers split the tree document id at ':', so "1234-ABCD:Music"
 * gives volume "1234-ABCD" and path "Music".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.Content;
using Android.OS;
using Android.OS.Storage;
using Android.Provider;
using Android.Net;
using Xamarin.Forms;

#pragma warning disable MA0049 // Type name should not match containing namespace.
namespace PTLite.Droid
{
	/// <summary>
	/// A class to handle Android storage volumes, for the sake of supporting
	/// non-primary removable storage (SD Card and USB OTG).
	/// </summary>
	public static class AndroidStorageVolume
	{
		public static string GetVolumeIdFromTreeUri(Android.Net.Uri treeUri)
		{
			string[] split = DocumentsContract.GetTreeDocumentId(treeUri).Split(':');
			// Split returns at least one element, so an id with no colon, such as "home", comes
			// back whole as the volume id.
			return split.Length > 0 ? split[0] : null;
		}

		public static string GetDocumentPathFromTreeUri(Android.Net.Uri treeUri)
		{
			string[] split = DocumentsContract.GetTreeDocumentId(treeUri).Split(':');
			// An id with no colon splits into a single element, so the path is null.
			return split.Length >= 2 ? split[1] : null;
		}

		public static IEnumerable<AndroidStorageVolumeInfo> WritableMountedMedia()
		{
			Trace.TraceInformation("WritableMountedMedia : searching");
			// Forms.Context supplies the Android context, and the returned system service is cast
			// to StorageManager.
			StorageManager storageManager = (StorageManager)Forms.Context.GetSystemService(Context.StorageService);
			// getStorageVolumes is found on the manager's runtime class and invoked reflectively,
			// which returns a Java list object.
			Java.Lang.Object storageVolumeList = storageManager.Class
				.GetDeclaredMethod("getStorageVolumes").Invoke(storageManager);
			Java.Lang.Class storageVolumeClass = Java.Lang.Class.ForName("android.os.storage.StorageVolume");
			Java.Lang.Reflect.Method getPath = storageVolumeClass.GetDeclaredMethod("getPath");
			Java.Lang.Reflect.Method getUuid = storageVolumeClass.GetDeclaredMethod("getUuid");
			Java.Lang.Reflect.Method isPrimary = storageVolumeClass.GetDeclaredMethod("isPrimary");
			Java.Lang.Reflect.Method isEmulated = storageVolumeClass.GetDeclaredMethod("isEmulated");
			Java.Lang.Reflect.Method isRemovable = storageVolumeClass.GetDeclaredMethod("isRemovable");
			Java.Lang.Reflect.Method toString = storageVolumeClass.GetDeclaredMethod("toString");
			Java.Lang.Reflect.Method getState = storageVolumeClass.GetDeclaredMethod("getState");
			// toArray is looked up on the list's own runtime class, so the result can be cast to a
			// Java object array for the loop.
			Java.Lang.Reflect.Method toArray = storageVolumeList.Class.GetDeclaredMethod("toArray");
			foreach (var volume in (Java.Lang.Object[])toArray.Invoke(storageVolumeList))
			{
				string volumeState = (string)getState.Invoke(volume);
				string uuid = (string)getUuid.Invoke(volume);
				string path = (string)getPath.Invoke(volume);
				bool isPrimaryVolume = (bool)isPrimary.Invoke(volume);
				bool isEmulatedVolume = (bool)isEmulated.Invoke(volume);
				bool isRemovableVolume = (bool)isRemovable.Invoke(volume);
				string description = (string)toString.Invoke(volume);
				AndroidStorageVolumeInfo info = new AndroidStorageVolumeInfo(uuid, path, isPrimaryVolume,
					isEmulatedVolume, isRemovableVolume, description);
				// Every volume is logged before filtering, so volumes that are not mounted still
				// show in the trace.
				Trace.TraceInformation($"WritableMountedMedia found : {info}");

				// Any other state string is logged and skipped, for example an unmounted or
				// removed volume.
				if (volumeState == "mounted")
				{
					Trace.TraceInformation($"WritableMountedMedia found mounted : {info}");
					yield return info;
				}
			}
		}
	}

#pragma warning restore MA0049 // Type name should not match containing namespace.
}
