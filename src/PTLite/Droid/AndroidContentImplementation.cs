using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using Android.Util;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using Android.Net;
using Paratext.Data;
using Paratext.Data.Archiving;
using Paratext.Data.Feedback;
using Paratext.Data.ProblemReporter;
using SharedNonPortable;
using PTLite.jsonInterops;
using System.Diagnostics;


#if DEBUG
using Debug = System.Diagnostics.Debug;
#endif

using SIL.Scripture;
using NetLoc;
using Paratext;
using Paratext.Data.Languages;
using Paratext.Data.ProjectComments.TagIcons;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.Repository;
using Paratext.Data.RegistryServerAccess;
using Paratext.Data.Users;
using Paratext.Marble;
using PTLite.Resources;
using PtxUtils;
using PtxUtils.Fonts;
using PtxUtils.Progress;
using SIL.WritingSystems;
using Xamarin.Forms;
using MessageBoxIcon = PtxUtils.AlertLevel;
using Platform = PtxUtils.Platform;

namespace PTLite.Droid
{
	public class AndroidContentImplementation : BaseContentImplementation
	{
		private const string LogFileName = "PTLite.DroidLog.log";
		private const string InstallArchFileName = "installarch.txt";

		public AndroidContentImplementation()
		{
			InitializationManager = new InitializationManager();

			PackageInfo packageInfo = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(
				Android.App.Application.Context.ApplicationContext.PackageName,
				0);
			Platform.PackageName = packageInfo.PackageName;
			Platform.PackageVersion = packageInfo.VersionName;
		}

		protected override string GetPublicDownloadFolder() =>
			Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)?.Path;


		protected override void RequestUSBWritePermissions() => ContextCompat.GetExternalFilesDirs(Android.App.Application.Context, null);

		protected override void RequestSDCardWritePermissions() => ContextCompat.GetExternalFilesDirs(Android.App.Application.Context, null);

		protected override string GetSDCardMountPoint()
		{
			Trace.TraceInformation("GetSDCardMountPoint: Searching for SDCard mount point.");
			var sdCard =AndroidStorageVolume.WritableMountedMedia()
				.FirstOrDefault(x => x.Removable && !x.Emulated && x.IsSdCard);
			if (sdCard != null)
			{
				Trace.TraceInformation($"GetSDCardMountPoint: found {sdCard}");
				return sdCard.Path;
			}
			
			Trace.TraceInformation("GetSDCardMountPoint: Failed to find SDCard mount point - falling back to searching /proc/mounts");
			foreach (var media in AndroidStorageVolume.WritableMountedMedia()){
				Trace.TraceInformation($"GetSDCardMountPoint Media: {media}");
			}
			ProcMountsParser mountsParser = new ProcMountsParser("/proc/mounts");
			ProcMountLine[] procMountLines = mountsParser.WriteableSDCards.ToArray();
			if (!procMountLines.Any())
				return null;
			return Path.Combine("/storage", procMountLines.First().MountPoint.Split('/').Last());
		}

		protected override string GetUSBMountPoint()
		{
			var usb = AndroidStorageVolume.WritableMountedMedia()
				.FirstOrDefault(x => x.Removable && !x.Emulated && x.IsUsb);
			if (usb != null)
			{
				return usb?.Path;
			}
			var external = AndroidStorageVolume.WritableMountedMedia()
				.FirstOrDefault(x => x.Removable && !x.Emulated && !x.IsSdCard);
			if (external != null)
			{
				return external?.Path;
			}
			ProcMountsParser mountsParser = new ProcMountsParser("/proc/mounts");
			ProcMountLine[] procMountLines = mountsParser.WriteableUsbDrives.ToArray();
			if (!procMountLines.Any())
				return null;
			var mountPoint =  procMountLines.First().MountPoint.Split('/').Last();
			return Path.Combine("/storage", mountPoint);
		}

		private static bool IsResourceValid(InstallableResource resource)
		{
			if (resource == null)
				return false;
			if (!resource.IsInvalid)
				return true;
			var allowedInvalidResources = new[]
			{
				"Syriac Peshitta",
				"Septuagint",
				"Biblia Hebraica",
				"UBS Greek New Testament",
				"Robinson-Pierpont Byzantine New Testament"
			};
			return allowedInvalidResources.Contains(resource.FullName);
		}
		
		/// <summary>
		/// Returns null if no resource is found at <param name="filePath">filePath</param>
		/// </summary>
		/// <param name="filePath">Path to resource (.p8z) file</param>
		/// <returns>The resource, or null if none was found</returns>
		private static InstallableResource GetResourceInfo(string filePath)
		{
			InstallableResource resource = null;
			try
			{
				resource = new InstallableResource(filePath, new PTLiteProjectDeleter(), new PTLiteMigrationOperations(), new PTLiteZippedResourcePasswordProvider());
			}
			catch (Exception e)
			{
				Trace.TraceError(e.ToString());
				Alert.Show(Path.GetFileName(filePath) + ": " + e.Message, Localizer.Str("Paratext"));
			}

			if (resource == null || (!IsResourceValid(resource) && resource.Name != "GCN"))
				return null;

			return resource;
		}
		
		/// <summary>
		/// Get file system path from androidX.DocumentFile URI.
		/// </summary>
		/// <param name="uri">URI retured by picking a folder with intent ACTION_OPEN_DOCUMENT_TREE</param>
		/// <returns>File system path</returns>
		private static string GetPathFromURI(Android.Net.Uri uri)
		{
			string volumeId = AndroidStorageVolume.GetVolumeIdFromTreeUri(uri);
			if (uri.Host.Contains("com.android.providers.downloads.documents"))
			{
				// Downloads Folder
				string dld = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path;
				return AndroidStorageVolume.GetDocumentPathFromTreeUri(uri) ?? dld;
			}
			if (uri.Host.Contains("com.android.externalstorage.documents") && volumeId == "home")
			{
				// Some tablets return "home" as docs dir
				var docsFolder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).Path;
				var path = AndroidStorageVolume.GetDocumentPathFromTreeUri(uri);
				if (path == null)
					return docsFolder;
				return Path.Combine(docsFolder, path);
			}
				
			Trace.TraceInformation("GetPathFromURI volumeId = " + volumeId);
			var info = AndroidStorageVolume.WritableMountedMedia();
			foreach (var inf in info)
			{
				Trace.TraceInformation($"Writable vols : {inf.UUID} {inf.Path} isPrimary {inf.Primary} isUSB {inf.IsUsb} isSD {inf.IsSdCard} isRemovable {inf.Removable} isEmulated {inf.Emulated} Description {inf.Description}");
			}
			var vol = info.FirstOrDefault(x => volumeId == x.UUID || (volumeId == "primary" && x.Primary));
			Trace.TraceInformation($"GetLocalResource vol = {vol}");
			if (vol == null)
			{
				vol = info.FirstOrDefault(x => x.Primary);
				Trace.TraceInformation($"Fallback - GetLocalResource vol = {vol}");
			}
			if (vol == null)
				return null;
			Trace.TraceInformation("GetPathFromURI vol.Path = " + vol.Path);
			var docPath = AndroidStorageVolume.GetDocumentPathFromTreeUri(uri);
			var folderPath = Path.Combine(vol.Path, docPath ?? "Documents");
			Trace.TraceInformation("GetPathFromURI path = " + folderPath);
			return folderPath;
		}

		/// <summary>
		/// Handle the bulk of GetLocalResources for Android (<see cref="GetLocalResources"/> handles storage access permissions)
		/// </summary>
		protected void GetLocalResourcesInternal(Action<List<ResourceInfo>> resourceCallBack)
		{
			Intent intent = new Intent(Intent.ActionOpenDocumentTree);

			intent.AddCategory(Intent.CategoryDefault);
			Action<Android.Net.Uri> folderPicked = null;
			folderPicked = (uri) =>
			{
				ActivityResultHandler.FolderPicked -= folderPicked;				// these callbacks can be called repeatedly, need to unsubscribe each time
				Trace.TraceInformation($"GetLocalResource Callback uri = {uri}");
				if (uri == null)
				{
					resourceCallBack(null);
					return;
				}

				string path = GetPathFromURI(uri);
				if (path == null)
				{
					resourceCallBack(null);
					return;
				}

				_installableLocalResources = new List<InstallableResource>();
				if (Directory.Exists(path))
				{
					try
					{
						Trace.TraceInformation("GetLocalResource path Exists = " + path);
						foreach (string installableFile in Directory.EnumerateFiles(path, "*.p8z"))
						{
							Trace.TraceInformation("GetLocalResource Found Resource = " + installableFile);
							if (new FileInfo(installableFile).Name.StartsWith("._"))
								continue;
							InstallableResource resourceInfo = GetResourceInfo(installableFile);
							if (resourceInfo != null)
								_installableLocalResources.Add(resourceInfo);
						}
					}
					catch (UnauthorizedAccessException e)
					{
						TraceError($"GetLocalResources {e} location: {path}");
						Alert.Show(string.Format(Localizer.Str("Paratext Lite was unable to read from location: {0}."), path),
							Localizer.Str("Unable to read from local resource."));
					}
				}

				Trace.TraceInformation($"GetLocalResource found {_installableLocalResources.Count} items.");
				var resourceInfos = InstallResourcesCollectionToResourceInfoCollection(_installableLocalResources).ToList();
				resourceCallBack(resourceInfos);
			};
			ActivityResultHandler.FolderPicked += folderPicked;
			Trace.TraceInformation("GetLocalResource calling StartActivityForResult");
			((Activity) Forms.Context).StartActivityForResult(Intent.CreateChooser(intent, Localizer.Str("Choose directory")), ActivityResultHandler.PickFolderCode);
		}

		/// <summary>
		/// Ensure the user has given the correct storage permissions before continuing with <param name="operation"></param>
		/// </summary>
		/// <param name="operation">Operation to run if permissions are correctly granted.</param>
		/// <param name="resultsCallback">Action to take after the operation is complete.</param>
		/// <param name="denyIsCritical">(Optional) Will invoke <param name="resultsCallback"> with null if permission is denied if set to true)</param></param>
		/// <exception cref="ArgumentNullException">If resultsCallback is null.</exception>
		protected void RequestStoragePermission(Action<Action<List<ResourceInfo>>> operation,
			Action<List<ResourceInfo>> resultsCallback, bool denyIsCritical = true)
		{
			if (operation == null)
				throw new ArgumentNullException(nameof(operation));

			if (resultsCallback == null)
				throw new ArgumentNullException(nameof(resultsCallback));

			Activity activity = (Activity) Forms.Context;
			string[] permissions = {
				Android.Manifest.Permission.ReadExternalStorage,
				Android.Manifest.Permission.WriteExternalStorage
			};
		
			if (Build.VERSION.SdkInt < BuildVersionCodes.M || activity.CheckSelfPermission(permissions[0]) ==
			                                Permission.Granted)
			{
				operation(resultsCallback);
				return;
			}

			Action<bool> resultHandler = null;
			// Action to done onec ActivityResultHandler.StorageAccessGranted is called (permission dialoge popup closed)
			resultHandler = success =>
			{
				ActivityResultHandler.StorageAccessGranted -= resultHandler;
				if (success || !denyIsCritical)
				{
					Action runOperation = () => operation(resultsCallback);
					Task.Run(runOperation).ContinueWith(t => resultsCallback(null), TaskContinuationOptions.OnlyOnFaulted);
				}
				else
				{
					resultsCallback(null);
				}
			};
			ActivityResultHandler.StorageAccessGranted += resultHandler;
			ActivityCompat.RequestPermissions((Activity) Forms.Context, permissions, ActivityResultHandler.AllowStorageAccess);
		}

		public override void GetLocalResources(Action<List<ResourceInfo>> resourceCallBack)
		{
			if (resourceCallBack == null)
				throw new ArgumentNullException(nameof(resourceCallBack));

			RequestStoragePermission(GetLocalResourcesInternal, resourceCallBack, denyIsCritical: true);
		}

		public override void GetDBLResources(Action<List<ResourceInfo>> resourceCallBack)
		{
			if (resourceCallBack == null)
				throw new ArgumentNullException(nameof(resourceCallBack));

			RequestStoragePermission(GetDBLResourcesInternal, resourceCallBack, denyIsCritical: false);
		}

		public override void ResetSettings()
		{
			try
			{
				DeleteAllFolderVersionFiles(Files);
				InitializationManager.Clear();
				ClearCaches();
				Hg.Default = null;
				_logTraceListener?.Close();
				Trace.Listeners.Remove(_logTraceListener);
				_logTraceListener = null;
				ErrorUtils.IgnoreErrorsWithRetry(
					"Try twice incase of temporary issues.", () =>
						Directory.Delete(Path.Combine(Files, "settings"),
							true), 2, 50);
				File.Delete(Path.Combine(Files, "localization.txt"));
			}
			catch (Exception e)
			{
				Trace.TraceError($"ResetSettings failed {e}");
			}
		}

		internal static void DeleteAllFolderVersionFiles(string files)
		{
			AssetUtils.DeleteVersionFile(files, "html");
			AssetUtils.DeleteVersionFile(files, "hg");
			AssetUtils.DeleteVersionFile(files, "cache");
			AssetUtils.DeleteVersionFile(files, "paratext");
			AssetUtils.DeleteVersionFile(files, "python2.7");
			AssetUtils.DeleteVersionFile(files, "settings");
		}

		protected virtual IAssetManager Assets => new AssetManagerManagerAdapter(Forms.Context);

		public override string Files => Path.Combine(Forms.Context.ApplicationInfo.DataDir, "files");

		internal static IEnumerable<string> LinkNames(string shortfilename, IEnumerable<string> parts)
		{
			while (parts.Any())
			{
				yield return shortfilename + parts.Aggregate("", (s, s1) => s + "." + s1);
				parts = parts.Reverse().Skip(1).Reverse();
			}
		}

		/// <summary>
		/// Only intended to be called after InstallAssets() has extracted the Hg files from the APK
		/// </summary>
		internal void SetupAndroidMercurial()
		{
			if (Hg.Default != null)
				return;

			var hgPath           = Path.Combine(Files, "hg", "bin", "hg");
			var mergeScriptPath  = Path.Combine(Files, "paratext", "Mercurial", "ParatextMerge.py");
			Hg.Default                  = new Hg(hgPath, mergeScriptPath, Path.Combine(Files, "paratext", "Mercurial/"));
			Hg.DefaultRunnerCreationFunc = (installPathArg, repositoryArg, mergePathArg) =>
			{
				return new AndroidHgExeRunner(Forms.Context.PackageManager, installPathArg, repositoryArg, mergePathArg);
			};
		}

		public static void CreateSymlinks(string filename)
		{
			if (!filename.Contains(".so."))
				return;
			var lib = filename.IndexOf(".so.", StringComparison.Ordinal);
			var shortfilename = filename.Substring(0, lib + 3);
			var parts = filename.Substring(lib + 3).Split(new[] {"."}, StringSplitOptions.RemoveEmptyEntries).Reverse()
				.Skip(1).Reverse();

			foreach (var name in LinkNames(shortfilename, parts))
			{
				using (var ln = Process.Start("/system/bin/ln", "-s " + filename + " " + name))
					ln?.WaitForExit();
			}
			using (var ln = Process.Start("/system/bin/ln", "-s " + filename + " " + shortfilename))
				ln?.WaitForExit();
		}

		internal static void Warn(string msg)
		{
			Log.Warn("PTLite", msg);
		}

		internal static async Task<bool> ProcessDirectory(IAssetManager assetManager, string dir, string targetDir)
		{
			string[] files = assetManager.List(dir).ToArray();
			if (!(files.Any()))
				return false;
			foreach (var file in files)
            {
                if (string.IsNullOrEmpty(file))
                    continue;

                if (!await ProcessDirectory(assetManager, Path.Combine(dir, file), targetDir))
                {
                    var target = Path.Combine(Path.Combine(targetDir, dir));
                    Directory.CreateDirectory(target);
                    target = Path.Combine(target, file);
                    try
                    {
                        using (StreamReader sr = new StreamReader(assetManager.Open(Path.Combine(dir, file))))
                        using (StreamWriter sw = new StreamWriter(target))
                        {
                            await sr.BaseStream.CopyToAsync(sw.BaseStream);
                            CreateSymlinks(target);
                        }
                    }
                    catch (Exception e)
                    {
                        Warn($"Error reading asset {e}");
                        if (file == "__init__.py")
                        {
                            Warn("creating empty file " + target);
                            File.Create(target).Dispose();
                        }
                    }
                }
            }

			return true;
		}

		public override string GetHtmlPath()
		{
			return Path.Combine(Files, "html");
		}

		public override string GetHtmlTemplate()
		{
			string script = "window.invokeCSharpAction = function (paneName, action, simpleData, json, cancelid, callbackid) { jsBridge.invokeAction(paneName, action, simpleData === undefined ? '' : simpleData, json === undefined ? '' : json, cancelid, callbackid); }\r\n";
			script += JSInteropsGenerator.Generate<CSharpObject>();
			return ResourcesHelper.Default.BaseHtml
				.Replace("$$_STYLE_$$", ResourcesHelper.Default.StylesCss)
				.Replace("$$_SCRIPT_$$", script)
				.Replace("$$_BUNDLE_$$", $"file://{Files}/html/bundle.js")
				.Replace("$$_DIRECTION_$$", DirectionString);
		}

		public override bool InstallAssets()
		{
			var installArch = Platform.ApplicationArchitectureString;
			var installArchFile = Path.Combine(Files, InstallArchFileName);
			if (File.Exists(installArchFile))
			{
				installArch = File.ReadAllText(installArchFile);
			}
			else
			{
				File.WriteAllText(installArchFile, Platform.ApplicationArchitectureString);
			}

			// Check to see if this data is different from what was installed earlier, if so different then set
			// flag to re-do the install.
			var copyAll = installArch != Platform.ApplicationArchitectureString;
			if (copyAll)
			{
				File.WriteAllText(installArchFile, Platform.ApplicationArchitectureString);
			}
			if (AssetUtils.ShouldCopyAssets(Files, "python2.7", copyAll))
			{
				Task.WaitAll(ProcessDirectory(Assets, "python2.7", Files));

				AssetUtils.WriteVersionFile(Files, "python2.7");

				var task = Process.Start("/system/bin/chmod", "750 " + Files + "/python2.7/bin/python2.7");
				task?.WaitForExit();
			}

			if (AssetUtils.ShouldCopyAssets(Files, "hg", copyAll))
			{
				Task.WaitAll(ProcessDirectory(Assets, "hg", Files));

				AssetUtils.WriteVersionFile(Files, "hg");
			}
			
			if (AssetUtils.ShouldCopyAssets(Files, "paratext", copyAll))
			{
				Task.WaitAll(ProcessDirectory(Assets, "paratext", Files));

				AssetUtils.WriteVersionFile(Files, "paratext");
			}
			return true;
		}

		public override void InstallBundle()
		{
			if (AssetUtils.ShouldCopyAssets(Files, "html"))
			{
				Task.WaitAll(ProcessDirectory(Assets, "html", Files));
				AssetUtils.WriteVersionFile(Files, "html");
			}
		}

		public override void SetCallback(CSharpObject cSharpObject)
		{
			base.SetCallback(cSharpObject);
			if (PtxUtils.Alert.Implementation is AndroidAlert androidAlert)
			{
				PtxUtils.Alert.Implementation = new HtmlAlert(_cSharpObject, androidAlert.Show);
			}
		}

		public override void PreSetupParatext()
		{
			PtxUtils.RegistryU.Implementation = new AndroidRegistryU();
			PtxUtils.Alert.Implementation = new AndroidAlert(Forms.Context);
			var dataDir = Path.Combine(Files, "Paratext8Projects");
			if (!Directory.Exists(dataDir))
				Directory.CreateDirectory(dataDir);
			PtxUtils.Platform.BaseDirectory = dataDir;

			_ptliteLogFilePath = System.IO.Path.Combine(Files, AndroidContentImplementation.LogFileName);
			_logTraceListener = new LogTraceListener(_ptliteLogFilePath, 1638400);

			System.Diagnostics.Trace.Listeners.Add(_logTraceListener);
			ProblemReporter.ProblemReportDetailsCreator = new AndroidProblemReporterDetailsCreator();
			ErrorReporter.Default = new ParatextLiteErrorReporter(Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(
				Android.App.Application.Context.ApplicationContext.PackageName,
				0).VersionName);
			PtxUtils.DataSettings<IParatextDataSettings>.Initialize(new AndroidPersistedParatextDataSettings());
			PtxUtils.DataSettings<IPtxUtilsSettings>.Initialize(new AndroidPersistedPtxUtilsSettings());
			SharedNonPortable.ResourceTransformCacher.Initialize(Path.Combine(Files, "cache"));
			try
			{
				InitializeLocalization();
			}
			catch (Exception exception)
			{
				Log.Error("PTLite", $"Localizer using {CurrentLocalization} failed {exception}");
				CurrentLocalization = "en";
			}

			FontFileFinder.Default = new AndroidFontFileFinder();
		}

		private void InitializeLocalization()
		{
			try
			{
				using (var streamReader = new StreamReader(Assets.Open("LocDir/" + (CurrentLocalization ?? "en") + ".xlf")))
				{
					Localizer.Default = new PTLiteLocalizer(streamReader, true);
				}
			}
			catch (Java.IO.FileNotFoundException)
			{
				if (CurrentLocalization == "en")
					throw;
				CurrentLocalization = "en";
			}
		}

		public override void InitializeScrTextCollection()
		{
			ScrTextCollection.Implementation = new PTLiteScrTextCollection();
			ScrTextCollection.LdmlAdapter = new AndroidLdmlAdapter();
			var dataDir = Path.Combine(Files, "Paratext8Projects");
			try
			{
				WritingSystemRepository.Initialize(new AndroidWritingSystemRepository(Files, new AndroidLog()));
			}
			catch (Exception ex)
			{
				Log.Error("PTLite", $"WS init failed {ex}");
				throw;
			}

			try
			{
				Paratext7ProjectLocator.Initialize(null);
				SIL.Scripture.Versification.Table.Implementation = new ParatextVersificationTable();
				ScrTextCollection.Initialize(dataDir);
				MarbleDataAccess.Default.Initialize();
				Paratext.Data.Feedback.FeedbackManager.Initialize(new PTLiteTrackerManager());
				_peerToPeerSendReceivePortEncapsulator = new PeerToPeerSendReceivePortEncapsulator(Android.OS.Build.Manufacturer + " " + Android.OS.Build.Model);
				_peerToPeerSendReceivePortEncapsulator.StartListening();
				_peerToPeerSendReceivePortEncapsulator.RequestPermission += PeerToPeerSendReceivePortEncapsulator_RequestPermission;
				_peerToPeerSendReceivePortEncapsulator.ReleasePermission += PeerToPeerSendReceivePortEncapsulatorOnReleasePermission;
				_peerToPeerSendReceivePortEncapsulator.NumberOfProjectsChanged +=
					PeerToPeerSendReceivePortEncapsulatorOnNumberOfProjectsChanged;
				_peerToPeerSendReceivePortEncapsulator.ReloadProject += PeerToPeerSendReceivePortEncapsulatorOnReloadProject;
			}
			catch (Exception ex)
			{
				Log.Error("PTLite", $"scrTextCollection.Initialize failed {ex}");
				throw;
			}
		}

		/// <summary>
		/// ImportantPerformanceNote: Reflection, logging, and loading lots of scripture files are slow.
		/// </summary>
		public override void SetupParatext()
		{
			AndroidTheme.Initialize();
			ProgressUtils.Implementation = new AndroidProgressUtilsImpl(this);
			SetupAndroidMercurial();
			ApplyGlobalOptions();
			TagIconManager.TagIconFactory = (name, file) => new XamarinTagIcon(name, file);
			TagIconManager.Initialize();
			Paratext.DerivedTranslation.TranslationStatusAnnotation.IconBasePath = Path.Combine(Files, "html", "Icon");
			var packageInfo = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(
				Android.App.Application.Context.ApplicationContext.PackageName,
				0);
			RESTClient.OverrideApplicationAgent = $"PTLite/{packageInfo.VersionName}";
			InitializeRegistryServer();
			base.SetupParatext();
		}

		protected override void InitializeRegistryServer()
		{
			RegistryServer.Initialize(GetAppInfo().packageVersion,
				new ParatextLiteRegistryServerRESTClient(GetAppInfo().packageVersion, "Android"),
				RegistrationInfo.DefaultUser);
		}

		protected override void OnSendReceived()
		{
			Memento.SetXml(lazyMemento.Value, Path.Combine(Files, "settings", "SendReceiveMemento.xml"));
		}

		public override async void InstallParatextFiles()
		{
			if (AssetUtils.ShouldCopyAssets(Files, "settings")) {
				Directory.CreateDirectory(Path.Combine(Files, "settings"));
				await ProcessDirectory(Assets, "settings", Files);
				AssetUtils.WriteVersionFile(Files, "settings");
			}

			if (AssetUtils.ShouldCopyAssets(Files, "cache"))
			{
				Directory.CreateDirectory(Path.Combine(Files, "cache"));
				AssetUtils.WriteVersionFile(Files, "cache");
			}

			if (AssetUtils.ShouldCopyAssets(Files, "Paratext8Projects")) {
				await ProcessDirectory(Assets, "Paratext8Projects", Files);
				AssetUtils.WriteVersionFile(Files, "Paratext8Projects");
			}
		}

		public override string CurrentLocalization
		{
			get => File.Exists(Path.Combine(Files, "localization.txt"))
				? File.ReadAllText(Path.Combine(Files, "localization.txt"))
				: null;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				File.WriteAllText(Path.Combine(Files, "localization.txt"), value);
				try
				{
					using (var streamReader = new StreamReader(Assets.Open("LocDir/" + value + ".xlf")))
					{
						Localizer.Default = new PTLiteLocalizer(streamReader, true);
					}
				}
				catch (Java.IO.FileNotFoundException)
				{
					Trace.TraceError("localization file: " + value + ".xlf does not exist.");
					if (value == "en")
						throw;
					CurrentLocalization = "en";
				}
			}
		}

		public override string GetLocalizationJSON() {
			return ((PTLiteLocalizer)Localizer.Default).GetJSON();
		}

		public override void CloseConnection() {
		}

		protected override string GetFeedbackScreenShot()
		{
			return ScreenShotManager.Screenshot;
		}

		protected override string GetFeedbackHtml()
		{
			return ScreenShotManager.HtmlAsFile;
		}

		public override void OpenWiFiSettings()
		{
			((Activity)Forms.Context).StartActivity(new Intent(Android.Provider.Settings.ActionWifiSettings));
		}

		public override Folder GetFilesAndFolders(string relativePath) {
			return GetFilesAndFoldersInternal(Forms.Context.ApplicationInfo.DataDir, relativePath);
		}

		private static string CombineWithinRoot(string root, string relativePath)
		{
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
			string path = Path.GetFullPath(Path.Combine(basePath, relativePath));
			string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
				? basePath
				: basePath + Path.DirectorySeparatorChar;
			if (path != basePath && !path.StartsWith(prefix, StringComparison.Ordinal))
				return null;
			return path;
		}

		internal static Folder GetFilesAndFoldersInternal(string root, string relativePath)
		{
			string path = CombineWithinRoot(root, relativePath);
			if (path == null || !Directory.Exists(path))
				return null;
			Folder folder = new Folder() {
				path = relativePath,
				folders = Directory.EnumerateDirectories(path).Select(x => Path.GetFileName(x)).ToArray(),
				files = Directory.EnumerateFiles(path).Select(x => Path.GetFileName(x)).ToArray()
			};
			return folder;
		}

		public override void DeleteFile(string relativePath) {
			DeleteFileInternal(Forms.Context.ApplicationInfo.DataDir, relativePath);
		}

		internal static void DeleteFileInternal(string root, string relativePath) {
			string path = CombineWithinRoot(root, relativePath);
			if (path == null || path == CombineWithinRoot(root, ""))
				throw new System.IO.FileNotFoundException(relativePath);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			else if (Directory.Exists(path))
			{
				Directory.Delete(path, recursive: true);
			}
			else
				throw new System.IO.FileNotFoundException(path);
		}

		public override string ReadFile(string relativePath) {
			return ReadFileInternal(Forms.Context.ApplicationInfo.DataDir, relativePath);
		}

		internal static string ReadFileInternal(string root, string relativePath) {
			string path = CombineWithinRoot(root, relativePath);
			if (path == null || !File.Exists(path))
				return null;
			using (var fileStream = File.OpenRead(path))
			{
				var zeros = 0;
				for (int i = 0; i < 100 && i < fileStream.Length; ++i)
				{
					if (fileStream.ReadByte() == 0)
						zeros++;
					if (zeros >= 2)
						return null; // It is a binary file
				}
			}
			return File.ReadAllText(path);
		}

		public override string TakeScreenshot(string htmlDump)
		{
			ScreenShotManager.Snap();
			ScreenShotManager.Html = htmlDump;
			return ScreenShotManager.Screenshot;
		}

		public override bool IsAppClosing()
		{
			return ((Activity)Forms.Context).IsFinishing;
		}

		protected IEnumerable<string> ReadLines(string file)
		{
			using (var reader = new StreamReader(Assets.Open(Path.Combine("LocDir", file))))
			{
				while (!reader.EndOfStream)
					yield return reader.ReadLine();
			}
		}

		public override IEnumerable<LocLanguageInfo> GetLocalizationLanguages()
		{
			var xlfList = Assets.List("LocDir").Where(x => x.EndsWith(".xlf"));
			foreach (var xlf in xlfList)
				yield return LocFileToLocLanguageInfo(xlf, ReadLines);
		}

		public override string ParatextProjectsDirectory => Path.Combine(Files, "Paratext8Projects");
		
		public override void ReportException(string message, string stack) {
			ReportException(new JSException(message, stack));
		}

		public override void ReportException(Exception e)
		{
			TraceFlush();
			var projectReportAttachment = CreateProblemReportAttachment(new[] {_ptliteLogFilePath});
			ErrorReporter.Default.ReportException(e, new[] {projectReportAttachment});
		}
		
		public override void RequestInstallFont()
		{
			Intent intent = new Intent(Intent.ActionGetContent);
			intent.AddCategory(Intent.CategoryOpenable);
			intent.SetType("*/*");
			Intent chooser = Intent.CreateChooser(intent, "Select ttf file.");
			intent.AddCategory(Intent.CategoryDefault);
			((Activity)Forms.Context).StartActivityForResult(chooser, ActivityResultHandler.InstallFontCode);
		}

		public override void BeginInvokeOnMainThread(Action a)
		{
			Device.BeginInvokeOnMainThread(a);
		}

		public override string LookupFigureFullPath(string uri)
		{
			return ActivityResultHandler.FigureNameToFullPath.TryGetValue(uri, out var theResult) ? theResult : null;
		}

		public override void OpenUrl(string url)
		{
			var uri = Android.Net.Uri.Parse(url);
			var intent = new Intent(Intent.ActionView, uri);
			((Activity)Forms.Context).StartActivity(intent);
		}
	}
}
