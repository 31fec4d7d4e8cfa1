/*
 * Hands listing and opening of packaged asset paths straight to the AssetManager of the context it
 * was built with.
 */
using System.IO;
using Android.Content;

namespace PTLite.Droid
{
	/// <summary>The app package's assets through Android's AssetManager.</summary>
	public class AssetManagerManagerAdapter : IAssetManager
	{
		readonly Context _context;

		public AssetManagerManagerAdapter(Context context)
		{
			_context = context;
		}

		public string[] List(string path) => _context.Assets.List(path);

		public Stream Open(string path) => _context.Assets.Open(path);
	}
}
