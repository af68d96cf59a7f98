// Stand-in for the Revit host (not Revit itself): the AdWindows ribbon (Autodesk.Windows) and UIFramework's combo, as mirrored by the UI ribbon.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public enum RibbonItemSize
    {
        Standard = 0,
        Large = 1
    }

    [Flags]
    public enum RibbonItemResizeStyles
    {
        None = 0,
        HideText = 1
    }

    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public ObservableCollection<RibbonPanel> Panels { get; } = new ObservableCollection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonSubPanelSource : RibbonPanelSource
    {
    }

    public class RibbonItemCollection : Collection<RibbonItem>
    {
    }

    // Image properties are WPF ImageSource, kept in object fields so the type loads without WPF.
    public class RibbonItem
    {
        private object _image;
        private object _largeImage;

        public string Id { get; set; }
        public string Name { get; set; }
        public string UID { get; set; }
        public object Tag { get; set; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public bool ShowText { get; set; } = true;
        public bool ShowImage { get; set; } = true;
        public RibbonItemSize Size { get; set; }
        public RibbonItemResizeStyles ResizeStyle { get; set; }
        public double Width { get; set; }
        public double MinWidth { get; set; }
        public double Height { get; set; }

        public ImageSource Image
        {
            get => (ImageSource)_image;
            set => _image = value;
        }

        public ImageSource LargeImage
        {
            get => (ImageSource)_largeImage;
            set => _largeImage = value;
        }

        /// <summary>
        /// Not in the AdWindows API. The Revit UI RibbonButton and ComboBoxMember use it to copy
        /// ButtonData images without a type check. A stored value that is not an ImageSource makes
        /// the Image getter throw InvalidCastException.
        /// </summary>
        internal object ImageObject
        {
            set => _image = value;
        }

        internal object LargeImageObject
        {
            set => _largeImage = value;
        }
    }

    public class RibbonButton : RibbonItem
    {
    }

    public class RibbonLabel : RibbonItem
    {
    }

    public class RibbonRowBreak : RibbonItem
    {
    }

    public class RibbonRowPanel : RibbonItem
    {
        public RibbonSubPanelSource Source { get; set; } = new RibbonSubPanelSource();
        public RibbonItemCollection Items => Source.Items;
    }

    public class RibbonPropertyChangedEventArgs : EventArgs
    {
        public RibbonPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }

    // Setting Current (in code or, on the host side, as the user's choice) raises CurrentChanged.
    public class RibbonList : RibbonItem
    {
        private object _current;

        public IList Items { get; } = new ObservableCollection<object>();

        public object Current
        {
            get => _current;
            set
            {
                if (Equals(_current, value))
                {
                    return;
                }

                var old = _current;
                _current = value;
                CurrentChanged?.Invoke(this, new RibbonPropertyChangedEventArgs(old, value));
            }
        }

        public event EventHandler<RibbonPropertyChangedEventArgs> CurrentChanged;
    }

    public class RibbonCombo : RibbonList
    {
    }
}

namespace UIFramework
{
    public class RvtRibbonCombo : Autodesk.Windows.RibbonCombo
    {
    }
}
