// Stand-in for the Revit host (not Revit itself): the Revit UI ribbon (panels, buttons, stacks, combos), each item backed by its AdWindows mirror.
using System.Windows.Media;
using UIFramework;

namespace Autodesk.Revit.UI
{
    public abstract class RibbonItemData
    {
        internal RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
    }

    // Image properties are WPF ImageSource, kept in object fields so the type loads without WPF.
    public abstract class ButtonData : RibbonItemData
    {
        private object _image;
        private object _largeImage;

        internal ButtonData(string name, string text) : base(name)
        {
            Text = text;
        }

        public string Text { get; set; }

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

        internal object ImageObject => _image;
        internal object LargeImageObject => _largeImage;
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public class ComboBoxData : RibbonItemData
    {
        public ComboBoxData(string name) : base(name)
        {
        }
    }

    public class ComboBoxMemberData : ButtonData
    {
        // Revit refuses a null or empty name or text.
        public ComboBoxMemberData(string name, string text) : base(name, text)
        {
            if (name == null || text == null)
                throw new ArgumentNullException(name == null ? nameof(name) : nameof(text));
            if (name.Length == 0 || text.Length == 0)
                throw new ArgumentException("The name and the text of a combo box member may not be empty.", name.Length == 0 ? nameof(name) : nameof(text));
        }
    }

    // The Revit-side item; Text, Enabled, Visible and the images live on its AdWindows item.
    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data, Autodesk.Windows.RibbonItem adItem)
        {
            Name = data.Name;
            ToolTip = data.ToolTip;
            AdItem = adItem;
            adItem.Name = data.Name;
            adItem.Text = (data as ButtonData)?.Text ?? data.Name;
        }

        internal Autodesk.Windows.RibbonItem AdItem { get; }
        public string Name { get; }
        public string ToolTip { get; set; }

        public string ItemText
        {
            get => AdItem.Text;
            set => AdItem.Text = value;
        }

        public bool Enabled
        {
            get => AdItem.IsEnabled;
            set => AdItem.IsEnabled = value;
        }

        public bool Visible
        {
            get => AdItem.IsVisible;
            set => AdItem.IsVisible = value;
        }
    }

    public class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data, Autodesk.Windows.RibbonItem adItem) : base(data, adItem)
        {
            adItem.ImageObject = data.ImageObject;
            adItem.LargeImageObject = data.LargeImageObject;
        }

        public ImageSource Image
        {
            get => AdItem.Image;
            set => AdItem.Image = value;
        }

        public ImageSource LargeImage
        {
            get => AdItem.LargeImage;
            set => AdItem.LargeImage = value;
        }
    }

    // AssemblyName and ClassName tell the host which IExternalCommand the button runs.
    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data, Autodesk.Windows.RibbonItem adItem) : base(data, adItem)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> _buttons = new List<PushButton>();

        internal PulldownButton(PulldownButtonData data, Autodesk.Windows.RibbonItem adItem) : base(data, adItem)
        {
        }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            if (_buttons.Any(b => b.Name == buttonData.Name))
            {
                throw new Exceptions.ArgumentException("Duplicate button name: " + buttonData.Name);
            }

            var button = new PushButton(buttonData, new Autodesk.Windows.RibbonButton { Id = AdItem.Id + "%" + buttonData.Name });
            _buttons.Add(button);
            return button;
        }

        public IList<PushButton> GetItems()
        {
            return _buttons.ToList();
        }
    }

    public class ComboBoxMember : RibbonItem
    {
        internal ComboBoxMember(ComboBoxMemberData data, Autodesk.Windows.RibbonItem adItem) : base(data, adItem)
        {
            adItem.ImageObject = data.ImageObject;
        }
    }

    // Current maps to the AdWindows combo's Current; the first member added becomes current.
    public class ComboBox : RibbonItem
    {
        private readonly List<ComboBoxMember> _members = new List<ComboBoxMember>();

        internal ComboBox(ComboBoxData data, RvtRibbonCombo adItem) : base(data, adItem)
        {
        }

        private RvtRibbonCombo Combo => (RvtRibbonCombo)AdItem;

        public ComboBoxMember Current
        {
            get => _members.FirstOrDefault(m => m.AdItem == Combo.Current);
            set => Combo.Current = value?.AdItem;
        }

        public ComboBoxMember AddItem(ComboBoxMemberData memberData)
        {
            var member = new ComboBoxMember(memberData, new Autodesk.Windows.RibbonButton { Id = AdItem.Id + "%" + memberData.Name });
            _members.Add(member);
            Combo.Items.Add(member.AdItem);
            if (Combo.Current == null)
            {
                Combo.Current = member.AdItem;
            }

            return member;
        }

        public IList<ComboBoxMember> AddItems(IList<ComboBoxMemberData> memberDataList)
        {
            return memberDataList.Select(AddItem).ToList();
        }

        public IList<ComboBoxMember> GetItems()
        {
            return _members.ToList();
        }
    }

    // Each AddItem puts one AdWindows item in the panel's Source.Items; each AddStackedItems puts
    // one RibbonRowPanel there holding the stacked items. Ids are "CustomCtrl_%tab%panel%name".
    public class RibbonPanel
    {
        private readonly string _tabName;
        private readonly Autodesk.Windows.RibbonPanel _adPanel;
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string tabName, string name, Autodesk.Windows.RibbonPanel adPanel)
        {
            _tabName = tabName;
            Name = name;
            _adPanel = adPanel;
        }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var item = CreateItem(itemData);
            _adPanel.Source.Items.Add(item.AdItem);
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2)
        {
            return AddStack(item1, item2);
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3)
        {
            return AddStack(item1, item2, item3);
        }

        public IList<RibbonItem> GetItems()
        {
            return _items.ToList();
        }

        private IList<RibbonItem> AddStack(params RibbonItemData[] itemData)
        {
            var row = new Autodesk.Windows.RibbonRowPanel();
            var items = itemData.Select(CreateItem).ToList();
            foreach (var item in items)
            {
                row.Items.Add(item.AdItem);
            }

            _adPanel.Source.Items.Add(row);
            return items;
        }

        private RibbonItem CreateItem(RibbonItemData data)
        {
            if (data == null || _items.Any(i => i.Name == data.Name))
            {
                throw new Exceptions.ArgumentException("Missing or duplicate item name: " + data?.Name);
            }

            var id = "CustomCtrl_%" + _tabName + "%" + Name + "%" + data.Name;
            // Only PushButtonData, PulldownButtonData and ComboBoxData are built here. Any other
            // data, ComboBoxMemberData included, throws ArgumentException, unlike Revit, whose
            // panels also take SplitButtonData, TextBoxData and RadioButtonGroupData. The name
            // check is made against every item, stacked ones included, so a name already used in a
            // stack also throws.
            RibbonItem item = data switch
            {
                PushButtonData push => new PushButton(push, new Autodesk.Windows.RibbonButton { Id = id }),
                PulldownButtonData pulldown => new PulldownButton(pulldown, new Autodesk.Windows.RibbonButton { Id = id }),
                ComboBoxData combo => new ComboBox(combo, new RvtRibbonCombo { Id = id }),
                _ => throw new Exceptions.ArgumentException("Unsupported ribbon item data: " + data.GetType().Name)
            };
            _items.Add(item);
            return item;
        }
    }
}
