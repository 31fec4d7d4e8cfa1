/*
 * Runs hg through a Python executable that ships as a native library, with environment variables
 * that point Python and hg at trees under the personal folder.
 */
using System;
using System.IO;
using Android.Content.PM;
using SharedNonPortable;

namespace PTLite.Droid
{
    public class AndroidHgExeRunner : BaseHgExeRunner
    {
        readonly PackageManager _pm;
        readonly string _nativeLibraryDir;
        protected string _targetDir;


        public AndroidHgExeRunner(PackageManager pm, string installPath, string repository, string mergePath) : base(installPath, repository, mergePath, false)
        {
            // The Python and hg trees referenced in InitializeEnvironment are expected under this
            // folder.
            _targetDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            _pm = pm;
            // The native library directory is looked up once, when the runner is constructed.
            _nativeLibraryDir = _pm.GetApplicationInfo("org.paratext.ptlite", PackageInfoFlags.SharedLibraryFiles).NativeLibraryDir;
        }
        public override void Initialize()
        {
            base.Initialize();
            // The executable is the Python binary packaged as a .so in the native library
            // directory; the hg script path is passed to it as an argument in RunHg.
            ExecutableFullPath = Path.Combine(_nativeLibraryDir, "libexepython2.7.so") ?? "";
        }

        public override void InitializeEnvironment(System.Collections.Generic.Dictionary<string, string> environment)
        {
            environment["HG"] = _installPath;
            // With _targetDir "/x" this becomes
            // "/x/python2.7/lib:/x/hg/lib/python/mercurial/cext".
            environment["LD_LIBRARY_PATH"] = _targetDir + "/python2.7/lib" + ":" + _targetDir + "/hg/lib/python/mercurial/cext";
            environment["LD_PRELOAD"] = "libffi.so:libbz2.so:libpython2.7.so";
            environment["PYTHONPATH"] = _targetDir + "/hg/lib/python/";
            // The Python bin folder is appended to the inherited PATH, not put in its place.
            environment["PATH"] = Environment.GetEnvironmentVariable("PATH") + (":" + _targetDir + "/python2.7/bin");
            environment["PYTHONHOME"] = _targetDir + "/python2.7/";
            environment["HGRCPATH"] = _targetDir + "/hg/.hg/hgrc";
            // HGMODULEPOLICY is added only when the process environment does not already set it.
            if (Environment.GetEnvironmentVariable("HGMODULEPOLICY") == null)
            {
                environment["HGMODULEPOLICY"] = "allow";
            }
        }

        /// <summary>
        /// For args "status" the final command line is "&lt;installPath&gt; status --config
        /// worker.enabled=False --config \"extensions.strip=\"", which turns off hg workers and
        /// turns on the strip extension.
        /// </summary>
        public override void RunHg(string args)
        {
            // hg command line uses single dash for two-letter options; double dash if "word". So "--config" parses into -c, -o, -n, ...
            args = _installPath + " " + args + " --config worker.enabled=False --config \"extensions.strip=\"";
            base.RunHg(args);
        }
    }
}
