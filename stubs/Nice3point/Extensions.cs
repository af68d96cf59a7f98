// Replacement for Nice3point.Revit.Extensions, written from the add-in's callers: unit, number, string, parameter, element, ribbon and window extensions.
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Nice3point.Revit.Extensions
{
    public static class UnitExtensions
    {
        private const double MillimetersPerFoot = 304.8;

        public static double FromMillimeters(this double millimeters)
        {
            return millimeters / MillimetersPerFoot;
        }

        public static double FromMillimeters(this int millimeters)
        {
            return millimeters / MillimetersPerFoot;
        }

        public static double ToMillimeters(this double feet)
        {
            return feet * MillimetersPerFoot;
        }

        public static double FromDegrees(this double degrees)
        {
            return degrees * Math.PI / 180;
        }

        public static double ToDegrees(this double radians)
        {
            return radians * 180 / Math.PI;
        }
    }

    public static class NumberExtensions
    {
        public static bool IsAlmostEqual(this double source, double value)
        {
            return Math.Abs(source - value) < 1e-9;
        }
    }

    public static class TextExtensions
    {
        public static bool IsNullOrWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }

    public static class ElementIdExtensions
    {
        public static bool AreEquals(this ElementId elementId, BuiltInCategory category)
        {
            return elementId.IntegerValue == (int)category;
        }
    }

    public static class ElementCastExtensions
    {
        public static T Cast<T>(this Element element) where T : Element
        {
            return (T)element;
        }
    }

    public static class ParameterExtensions
    {
        public static bool AsBool(this Parameter parameter)
        {
            return parameter.AsInteger() == 1;
        }

        public static bool Set(this Parameter parameter, bool value)
        {
            return parameter.Set(value ? 1 : 0);
        }
    }

    public static class RibbonExtensions
    {
        public static PushButton AddPushButton<TCommand>(this RibbonPanel panel, string buttonText) where TCommand : IExternalCommand, new()
        {
            var type = typeof(TCommand);
            return (PushButton)panel.AddItem(new PushButtonData(type.FullName, buttonText, type.Assembly.Location, type.FullName));
        }

        public static PulldownButton AddPullDownButton(this RibbonPanel panel, string name, string buttonText)
        {
            return (PulldownButton)panel.AddItem(new PulldownButtonData(name, buttonText));
        }

        public static ComboBox AddComboBox(this RibbonPanel panel, string name)
        {
            return (ComboBox)panel.AddItem(new ComboBoxData(name));
        }
    }

    public static class WindowExtensions
    {
        public static void Show(this Window window, IntPtr handle)
        {
            new WindowInteropHelper(window) { Owner = handle };
            window.Show();
        }
    }
}
