/*
 * Checks add-in-wide behaviour: which buttons are available per document kind and editing state,
 * rejection of a shared parameter resource that names an unknown parameter, removal of the temp
 * folder on shutdown, and the error dialog of a failing command. Most tests start a fresh
 * AddInHost, so each sees an empty TaskDialog.Shown list.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;
using ValmeLia.Core.Models.Enums;
using ValmeLia.Core.Services;
using ValmeLia.DB.Abstractions;
using ValmeLia.UIApp;
using ValmeLia.UIApp.Models.SharedParameters;
using ValmeLia.UIApp.Revit.Commands.Availability;
using ValmeLia.UIApp.Services;
using Xunit;

namespace ValmeLia.Tests
{
    public class AppTests
    {
        // A command whose work fails, as any command's would on an unexpected model.
        private class FailingCommand : RevitAppCommand<App>
        {
            public override Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements) =>
                throw new InvalidOperationException("The run could not be read.");
        }

        [Fact]
        public void Buttons_are_available_by_document_kind_and_greyed_while_the_run_configuration_is_edited()
        {
            var host = AddInHost.Start();
            // A shipped family file beside the add-in's assembly, opened to give the in-family
            // case.
            var familyPath = Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "Families", "BRX", "BRX_straight.rfa");
            var familyDocument = host.Resolve<IFamilyLoaderService>().OpenRevitFamily(host.Document.Application, familyPath);
            // No active document: the no-document case.
            var noDocument = new UIApplication(host.Document.Application);
            var inFamily = new UIApplication(host.Document.Application) { ActiveUIDocument = new UIDocument(familyDocument) };
            var inProject = host.UIApplication;
            // The editing flag is static. It is saved here and restored in finally so later tests
            // see its original value.
            var editing = RunSettingsUIService.RunSettingsEnabled;
            // Results are in the order no document, family, project.
            bool[] Available(IExternalCommandAvailability availability) =>
                new[] { noDocument, inFamily, inProject }.Select(app => availability.IsCommandAvailable(app, new CategorySet())).ToArray();
            try
            {
                Assert.Equal(new[] { true, true, true }, Available(new AvailableAlways()));
                Assert.Equal(new[] { false, false, true }, Available(new AvailableOnProject()));
                SetEditing(false);
                Assert.Equal(new[] { false, false, true }, Available(new AvailableWhenNotEditingRunConfiguration()));
                SetEditing(true);
                Assert.Equal(new[] { false, false, false }, Available(new AvailableWhenNotEditingRunConfiguration()));
            }
            finally
            {
                SetEditing(editing);
            }
        }

        /// <summary>
        /// Writes the static property through reflection, with a null target because it is static.
        /// </summary>
        private static void SetEditing(bool value) =>
            typeof(RunSettingsUIService).GetProperty(nameof(RunSettingsUIService.RunSettingsEnabled)).SetValue(null, value);

        [Fact]
        public void The_shared_parameter_file_is_refused_when_a_class_describes_no_known_parameter()
        {
            // The resource is read from the test assembly, which is passed as the second argument.
            var configuration = new SharedParametersConfiguration("Data.UnknownClass_SharedParameters.txt");

            var error = Assert.Throws<InvalidDataException>(() =>
                new SharedParametersFactory<HGSharedParameterETIMClass>(configuration, typeof(AppTests).Assembly));
            // The message names the class whose description matched no known parameter.
            Assert.Contains("Name: EF999999 - Unknown", error.Message);
        }

        [Fact]
        public void Shutdown_removes_the_temp_folder_with_its_content()
        {
            var host = AddInHost.Start();
            // A nested folder with a file shows that removal also takes subfolders and their
            // content.
            Directory.CreateDirectory(Path.Combine(AppConfig.TempDirPath, "sub"));
            File.WriteAllText(Path.Combine(AppConfig.TempDirPath, "sub", "UpdateValmeLia.xml"), "<UpdateFileContent />");

            // A new App instance shuts down using the host's container.
            var result = new App().OnShutdown(host.Container, new UIControlledApplication(new ControlledApplication(host.Document.Application)));

            Assert.Equal(Result.Succeeded, result);
            Assert.False(Directory.Exists(AppConfig.TempDirPath));
        }

        [Fact]
        public void A_failing_command_shows_its_error_in_a_dialog_and_returns_failed()
        {
            var host = AddInHost.Start();
            var message = string.Empty;

            // Calls the entry point without a container, as Revit does. The test expects it to
            // turn the thrown exception into Result.Failed and exactly one error dialog that
            // carries the exception message.
            var result = new FailingCommand().Execute(new ExternalCommandData { Application = host.UIApplication }, ref message, new ElementSet());

            Assert.Equal(Result.Failed, result);
            var dialog = Assert.Single(TaskDialog.Shown);
            Assert.Equal("ValmeLia - Error", dialog.Title);
            Assert.Equal("The run could not be read.", dialog.MainContent);
            Assert.Equal(TaskDialogIcon.TaskDialogIconError, dialog.MainIcon);
        }
    }
}
