/*
 * Maps three fixed resource names to the display names shown for them; any other name is returned
 * unchanged.
 */
using Paratext.Base.DerivedTranslation;
using Paratext.Data;
using Paratext.Marble;

namespace SharedNonPortable.Marble
{
    public class InstallResources
    {
        const string imgLD_Name = "IMG_LD";
        const string imgSD_Name = "IMG_SD";
        const string imgHD_Name = "IMG_HD";
        const string imgLD_DisplayName = "IMG1_LD";
        const string imgSD_DisplayName = "IMG2_SD";
        const string imgHD_DisplayName = "IMG3_HD";

        /// <summary>
        /// The match is exact: IMG_SD yields IMG2_SD, while a name matching none of the three
        /// cases, including one that differs only in letter case, falls through to the default.
        /// </summary>
        public static string GetDisplayName(InstallableRemoteMarbleResource resource)
        {
            switch (resource.Name)
            {
                case imgLD_Name:
                    return imgLD_DisplayName;
                case imgSD_Name:
                    return imgSD_DisplayName;
                case imgHD_Name:
                    return imgHD_DisplayName;
                default:
                    return resource.Name;
            }
        }
    }
}
