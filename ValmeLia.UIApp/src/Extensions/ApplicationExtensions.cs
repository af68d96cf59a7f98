using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using System;

namespace ValmeLia.UIApp.Extensions
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Must be paired with SupressAllWarningsEnd. Each start adds another subscription of the
        /// same handler, and each end removes one.
        /// </summary>
        public static void SupressAllWarningsStart(this Application app)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            app.FailuresProcessing += SupressAllWarnings;
        }
        public static void SupressAllWarningsEnd(this Application app)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            app.FailuresProcessing -= SupressAllWarnings;
        }

        private static void SupressAllWarnings(object sender, FailuresProcessingEventArgs e)
        {
            // Only warnings are deleted. Errors still go through normal failure handling in every
            // transaction while the handler is attached.
            e.GetFailuresAccessor().DeleteAllWarnings();
        }
    }
}
