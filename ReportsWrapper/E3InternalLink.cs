/*
 * Holds one IE3Link shared by all reports, together with a count of open reports. SetIE3Link keeps
 * only the first link but counts every call. When CloseReport brings the count to zero, it drops
 * the link and forces a full garbage collection, waiting for finalizers.
 */
namespace ReportsWrapper
{
    using System;

    public static class E3InternalLink
    {
        private static IE3Link st_IE3Link;
        private static int st_nReports;

        public static IE3Link GetIE3Link()
        {
            return st_IE3Link;
        }

        public static void CloseReport()
        {
            st_nReports--;
            if (st_nReports == 0)
            {
                st_IE3Link = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public static void SetIE3Link(IE3Link ie3Link)
        {
            if (st_IE3Link == null)
            {
                st_IE3Link = ie3Link;
            }
            st_nReports++;
        }
    }
}
