/*
 * Fills the product and platform sections of a problem report with the app package's name and
 * version, device build fields, screen metrics and memory figures.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Paratext.Data.ProblemReporter;
using PtxUtils;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace PTLite.Droid
{
    public class AndroidProblemReporterDetailsCreator : ProblemReportDetailsCreator
    {
        Android.Content.Context appContext;
        internal AndroidProblemReporterDetailsCreator()
        {
            appContext = Application.Context.ApplicationContext;
        }

        /// <summary>
        /// Despite its name, this returns the package name read back from the package info.
        /// </summary>
        string AppName
        { 
            get
            {
                return appContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).PackageName;
            }
        }

        string AppVersion
        {
            get
            {
                return appContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionName;
            }
        }

        /// <summary>
        /// Each line has a six-space indent and ends with CRLF, like the platform lines below.
        /// </summary>
        protected override void AppendProductDetails(StringBuilder sb)
        {
            sb.AppendFormat("      Product Name: {0}\r\n", AppName);
            sb.AppendFormat("      Product Version: {0}\r\n", AppVersion);
        }

        protected override void AppendPlatformDetails(StringBuilder sb)
        {
            ActivityManager actManager = Application.Context.ApplicationContext.GetSystemService(Android.Content.Context.ActivityService) as ActivityManager;
            var memoryInfo = new ActivityManager.MemoryInfo();
            // If the service lookup gives null, memoryInfo keeps its default values and the memory
            // lines report 0.
            if (actManager != null)
            {
                actManager.GetMemoryInfo(memoryInfo);
            }

            ActivityManager.RunningAppProcessInfo info = new ActivityManager.RunningAppProcessInfo();

            ActivityManager.GetMyMemoryState(info);
            PackageInfo pinfo = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0);
            sb.AppendFormat("      Process Architecture: {0}\r\n", Platform.ApplicationArchitectureString);
            sb.AppendFormat("      APK Version Number: {0}\r\n", pinfo.VersionCode);
            sb.AppendFormat("      Manufacturer: {0}\r\n", Build.Manufacturer);
            sb.AppendFormat("      Model: {0}\r\n", Build.Model);
            sb.AppendFormat("      Brand: {0}\r\n", Build.Brand);
            sb.AppendFormat("      Board: {0}\r\n", Build.Board);
            sb.AppendFormat("      Device: {0}\r\n", Build.Device);
            sb.AppendFormat("      Hardware: {0}\r\n", Build.Hardware);
            sb.AppendFormat("      Product: {0}\r\n", Build.Product);
            sb.AppendFormat("      Display: {0}\r\n", Build.Display);
            sb.AppendFormat("      SDK: {0}\r\n", Build.VERSION.Sdk);
            sb.AppendFormat("      Target SDK: {0}\r\n", appContext.ApplicationInfo.TargetSdkVersion);
            sb.AppendFormat("      Supported ABIS: {0}\r\n", string.Join(',', Build.SupportedAbis));
            sb.AppendFormat("      ScreenWidth (dp): {0}\r\n", App.ScreenWidth);
            sb.AppendFormat("      ScreenHeight (dp): {0}\r\n", App.ScreenHeight);
            sb.AppendFormat("      DPI : {0}\r\n", App.DPI);
            // TotalMem is in bytes and integer division truncates, so 3,000,000,000 bytes is shown
            // as 2929687 KBs.
            sb.AppendFormat("      MemoryInfo.TotalMemory : {0} KBs\r\n", memoryInfo.TotalMem / 1024);
            sb.AppendFormat("      MemoryInfo.AvailMemory : {0} KBs\r\n", memoryInfo.AvailMem / 1024);
        }

        protected override void AppendDotNetVersion(StringBuilder sb)
        {
            // Android cannot report this.  The .net version can't be reported via managed code.
        }
    }

}
