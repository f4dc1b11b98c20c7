// Stand-in for the drawing tablet's driver check. The tablet and its driver are a device that is
// not here, so this answers that no tablet is present; Waitting's start-up check stays in force.
namespace DiaryNameSpace
{
    public static class DetectDratelixDriverUtil
    {
        /// <summary>
        /// Whether the drawing tablet's driver is present: no tablet here, so false.
        /// </summary>
        public static bool DetectDratelixDriver()
        {
            return false;
        }
    }
}
