/*
 * Mirrors OrientationTypeUtils for ProjectViewType: both directions go through EnumStringly, and
 * parsing hands it ProjectViewType.Basic where the orientation version hands it Unknown.
 */
using PTLite.jsInterops;

namespace PTLite.jsInterops {
    public static class ProjectViewTypeUtils {
        public static string Stringify(this ProjectViewType v) {
            return EnumStringly<ProjectViewType>.Stringify(v);
        }
        public static ProjectViewType ToProjectViewType(this string str) {
            return EnumStringly<ProjectViewType>.FromString(str, ProjectViewType.Basic);
        }
    }
}
