// Stand-in for the DevExpress WPF controls (host UI, not rebuilt): the report designer, its ribbon
// and bar items as plain WPF elements that keep what is set on them, so the program's window
// compiles and its code runs; nothing is drawn beyond plain WPF.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.XtraReports.UI;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/ribbon", "DevExpress.Xpf.Ribbon")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/reports/userdesigner", "DevExpress.Xpf.Reports.UserDesigner")]

namespace DevExpress.Mvvm.UI
{
    public static class LayoutTreeHelper
    {
        /// <summary>
        /// Every descendant of the element in the visual tree, depth first.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject parent)
        {
            if (parent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var descendant in GetVisualChildren(child))
                    yield return descendant;
            }
        }
    }
}

namespace DevExpress.Xpf.Core
{
    public class SimpleButton : Button { }
}

namespace DevExpress.Xpf.Printing { }

namespace DevExpress.Xpf.Editors.Popups { }

namespace DevExpress.Xpf.Bars
{
    public class ItemClickEventArgs : RoutedEventArgs
    {
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    [ContentProperty("Content")]
    public class BarItem : FrameworkContentElement
    {
        public object Content { get; set; }

        /// <summary>
        /// Raised by the ribbon when the item is clicked; the stand-in ribbon draws no items.
        /// </summary>
        public event ItemClickEventHandler ItemClick;
    }

    public class BarButtonItem : BarItem { }

    /// <summary>
    /// A ribbon customization that adds its element to the designer's ribbon.
    /// </summary>
    [ContentProperty("Element")]
    public class AddAction : FrameworkContentElement
    {
        public object Element { get; set; }
    }
}

namespace DevExpress.Xpf.Ribbon
{
    [ContentProperty("Items")]
    public class RibbonPageGroup : FrameworkContentElement
    {
        public object Caption { get; set; }
        public Collection<DevExpress.Xpf.Bars.BarItem> Items { get; } = new Collection<DevExpress.Xpf.Bars.BarItem>();
    }

    [ContentProperty("Groups")]
    public class RibbonPage : FrameworkContentElement
    {
        public object Caption { get; set; }
        public bool IsSelected { get; set; }
        public Collection<RibbonPageGroup> Groups { get; } = new Collection<RibbonPageGroup>();
    }

    public class RibbonPageCategoryBase
    {
        public List<RibbonPage> ActualPages { get; } = new List<RibbonPage>();
    }

    public class RibbonPropertyChangedEventArgs : EventArgs
    {
    }

    public delegate void RibbonPropertyChangedEventHandler(object sender, RibbonPropertyChangedEventArgs e);

    public class RibbonControl : Control
    {
        public List<RibbonPageCategoryBase> ActualCategories { get; } = new List<RibbonPageCategoryBase> { new RibbonPageCategoryBase() };

        /// <summary>
        /// Raised when another page is selected; the stand-in ribbon draws no pages to select.
        /// </summary>
        public event RibbonPropertyChangedEventHandler SelectedPageChanged;
    }
}

namespace DevExpress.Xpf.Reports.UserDesigner
{
    public class ReportDesignerDocument
    {
        public XtraReport Report { get; }

        public ReportDesignerDocument(XtraReport report)
        {
            Report = report;
        }
    }

    public class ReportDesignerViewBase : ContentControl
    {
        public event DependencyPropertyChangedEventHandler ActiveDocumentChanged;

        internal void OnActiveDocumentChanged(ReportDesignerDocument old, ReportDesignerDocument document)
            => ActiveDocumentChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(ReportDesigner.ActiveDocumentProperty, old, document));
    }

    public class ReportDesignerClassicView : ReportDesignerViewBase { }

    public class ReportDesignerCommands
    {
        protected virtual void SaveDocumentAs() { }

        protected virtual void RunPageSetup() { }
    }

    public class SqlWizardSettings
    {
        public DevExpress.DataAccess.Wizard.SensitiveInfoSavingBehavior DatabaseCredentialsSavingBehavior { get; set; }
    }

    public class DataSourceWizardSettings
    {
        public SqlWizardSettings SqlWizardSettings { get; } = new SqlWizardSettings();
    }

    /// <summary>
    /// The designer: holds its active document, its ribbon (with the pages that the customization
    /// actions add) and its view.
    /// </summary>
    public class ReportDesigner : ContentControl
    {
        public static readonly DependencyProperty ActiveDocumentProperty =
            DependencyProperty.Register("ActiveDocument", typeof(ReportDesignerDocument), typeof(ReportDesigner));

        private ReportDesignerViewBase _view;

        public ObservableCollection<object> RibbonCustomizationActions { get; } = new ObservableCollection<object>();
        private readonly DevExpress.Xpf.Ribbon.RibbonControl _ribbon = new DevExpress.Xpf.Ribbon.RibbonControl();
        public ReportDesignerCommands Commands { get; set; }
        public DataSourceWizardSettings DataSourceWizardSettings { get; } = new DataSourceWizardSettings();
        public bool ShowPreviewTab { get; set; }

        public event DependencyPropertyChangedEventHandler ActiveDocumentChanged;

        public ReportDesigner()
        {
            // The pages that AddAction customizations bring in go into the ribbon's first category.
            RibbonCustomizationActions.CollectionChanged += (s, e) =>
            {
                foreach (var action in e.NewItems.OfType<DevExpress.Xpf.Bars.AddAction>())
                    if (action.Element is DevExpress.Xpf.Ribbon.RibbonPage page)
                        _ribbon.ActualCategories[0].ActualPages.Add(page);
            };
            // A document opened before the designer is shown is reported once the designer is
            // loaded, when its ribbon is in the visual tree.
            Loaded += (sender, e) =>
            {
                if (!_loaded && ActiveDocument != null)
                    OnActiveDocumentChanged(null, ActiveDocument);
                _loaded = true;
            };
        }

        private bool _loaded;

        public ReportDesignerViewBase View
        {
            get => _view;
            set
            {
                _view = value;
                Content = new StackPanel { Children = { _ribbon, value } };
            }
        }

        public ReportDesignerDocument ActiveDocument
        {
            get => (ReportDesignerDocument)GetValue(ActiveDocumentProperty);
            private set
            {
                var old = ActiveDocument;
                SetValue(ActiveDocumentProperty, value);
                if (_loaded)
                    OnActiveDocumentChanged(old, value);
            }
        }

        private void OnActiveDocumentChanged(ReportDesignerDocument old, ReportDesignerDocument document)
        {
            _view?.OnActiveDocumentChanged(old, document);
            ActiveDocumentChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(ActiveDocumentProperty, old, document));
        }

        public void OpenDocument(string fileName)
        {
            var report = new XtraReport();
            report.LoadLayoutFromXml(fileName);
            ActiveDocument = new ReportDesignerDocument(report);
        }

        public void NewDocument()
        {
            ActiveDocument = new ReportDesignerDocument(new XtraReport());
        }
    }
}
