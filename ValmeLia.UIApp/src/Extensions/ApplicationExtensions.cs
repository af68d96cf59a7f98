using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using System;

namespace ValmeLia.UIApp.Extensions
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Must be paired with SuppressAllWarningsEnd. Each start adds another subscription of the
        /// same handler, and each end removes one.
        /// </summary>
        public static void SuppressAllWarningsStart(this Application app)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            app.FailuresProcessing += SuppressAllWarnings;
        }
        public static void SuppressAllWarningsEnd(this Application app)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            app.FailuresProcessing -= SuppressAllWarnings;
        }

        private static void SuppressAllWarnings(object sender, FailuresProcessingEventArgs e)
        {
            // Only warnings are deleted. Errors still go through normal failure handling in every
            // transaction while the handler is attached.
            e.GetFailuresAccessor().DeleteAllWarnings();
        }
    }
}
