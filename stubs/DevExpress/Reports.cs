// Stand-in for the DevExpress reporting engine (a renderer, not rebuilt): reports keep what is set
// on them and save their name, display name, bookmark and data-source kind as layout XML;
// rendering, export and printing draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Xml.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;

namespace DevExpress.DataAccess.Json
{
    public class JsonDataSource { }
}

namespace DevExpress.DataAccess.Excel
{
    public class ExcelDataSource { }
}

namespace DevExpress.DataAccess.Sql
{
    public class SqlDataSource { }
}

namespace DevExpress.DataAccess.Wizard
{
    public enum SensitiveInfoSavingBehavior
    {
        Always,
        Never,
        Prompt
    }
}

namespace DevExpress.Printing
{
    public class Page { }
}

namespace DevExpress.XtraPrinting.Drawing
{
    public enum DirectionMode
    {
        Horizontal,
        ForwardDiagonal,
        Vertical,
        BackwardDiagonal
    }

    public class PageWatermark
    {
        public string Text { get; set; } = string.Empty;
        public DirectionMode TextDirection { get; set; }
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
        public int TextTransparency { get; set; }
        public bool ShowBehind { get; set; }

        public void CopyFrom(PageWatermark source)
        {
            Text = source.Text;
            TextDirection = source.TextDirection;
            Font = source.Font;
            ForeColor = source.ForeColor;
            TextTransparency = source.TextTransparency;
            ShowBehind = source.ShowBehind;
        }
    }

    public class Watermark : PageWatermark { }
}

namespace DevExpress.XtraPrinting
{
    public delegate void PrintDocumentEventHandler(object sender, PrintDocumentEventArgs e);

    public class PrintDocumentEventArgs : EventArgs
    {
        public PrintDocument PrintDocument { get; }

        public PrintDocumentEventArgs(PrintDocument printDocument)
        {
            PrintDocument = printDocument;
        }
    }

    public delegate void PrintProgressEventHandler(object sender, PrintProgressEventArgs e);

    public class PrintProgressEventArgs : EventArgs
    {
        public PageSettings PageSettings { get; }

        public PrintProgressEventArgs(PageSettings pageSettings)
        {
            PageSettings = pageSettings;
        }
    }

    public class PrintingSystemBase
    {
        public event PrintDocumentEventHandler StartPrint;

        internal void OnStartPrint(PrintDocument document) => StartPrint?.Invoke(this, new PrintDocumentEventArgs(document));
    }
}

namespace DevExpress.XtraReports.Parameters
{
    public class ParametersRequestEventArgs : EventArgs { }
}

namespace DevExpress.XtraReports
{
    public interface IReport
    {
        Watermark Watermark { get; }
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XRControl
    {
        public string Name { get; set; }
    }

    public class XtraReport : XRControl, DevExpress.XtraReports.IReport
    {
        public string DisplayName { get; set; }
        public string Bookmark { get; set; }
        public object DataSource { get; set; }
        public Watermark Watermark { get; } = new Watermark();
        public bool DrawWatermark { get; set; }
        public List<DevExpress.Printing.Page> Pages { get; } = new List<DevExpress.Printing.Page>();
        public PrintingSystemBase PrintingSystem { get; } = new PrintingSystemBase();

        public event EventHandler<DevExpress.XtraReports.Parameters.ParametersRequestEventArgs> ParametersRequestSubmit;
        public event EventHandler AfterPrint;
        public event PrintProgressEventHandler PrintProgress;
        public event PrintEventHandler BeforePrint;

        /// <summary>
        /// Writes the layout: the root element carries the report's name, display name, bookmark
        /// and the kind of its data source.
        /// </summary>
        public void SaveLayoutToXml(string fileName)
        {
            string dataSourceKind = DataSource is DevExpress.DataAccess.Json.JsonDataSource ? "Json"
                : DataSource is DevExpress.DataAccess.Excel.ExcelDataSource ? "Excel"
                : DataSource is DevExpress.DataAccess.Sql.SqlDataSource ? "Sql" : null;
            // Unlike DevExpress, whose layout XML holds the whole report with its bands, controls
            // and data-source settings, this stub writes one empty root element with at most these
            // four attributes.
            new XDocument(new XElement("XtraReportsLayoutSerializer",
                Name == null ? null : new XAttribute("Name", Name),
                DisplayName == null ? null : new XAttribute("DisplayName", DisplayName),
                Bookmark == null ? null : new XAttribute("Bookmark", Bookmark),
                dataSourceKind == null ? null : new XAttribute("DataSource", dataSourceKind))).Save(fileName);
        }

        public void LoadLayoutFromXml(string fileName)
        {
            XElement root = XDocument.Load(fileName).Root;
            Name = (string)root.Attribute("Name");
            DisplayName = (string)root.Attribute("DisplayName");
            Bookmark = (string)root.Attribute("Bookmark");
            // The data source read back here is a new, empty object of the saved kind, not the
            // configured source that DevExpress restores from a layout.
            switch ((string)root.Attribute("DataSource"))
            {
                case "Json": DataSource = new DevExpress.DataAccess.Json.JsonDataSource(); break;
                case "Excel": DataSource = new DevExpress.DataAccess.Excel.ExcelDataSource(); break;
                case "Sql": DataSource = new DevExpress.DataAccess.Sql.SqlDataSource(); break;
                default: DataSource = null; break;
            }
        }

        /// <summary>
        /// The stand-in renders one empty page.
        /// </summary>
        public void CreateDocument()
        {
            Pages.Clear();
            Pages.Add(new DevExpress.Printing.Page());
        }

        /// <summary>
        /// This stub writes nothing to the stream, whereas DevExpress renders the report into it as
        /// an image in the given format.
        /// </summary>
        public void ExportToImage(Stream stream, ImageFormat format)
        {
        }

        /// <summary>
        /// Raises the print events in the order the engine does; nothing reaches a printer.
        /// </summary>
        public void Print(string printerName)
        {
            var document = new PrintDocument();
            document.PrinterSettings.PrinterName = printerName;
            BeforePrint?.Invoke(this, new PrintEventArgs());
            PrintingSystem.OnStartPrint(document);
            PrintProgress?.Invoke(this, new PrintProgressEventArgs(document.DefaultPageSettings));
            AfterPrint?.Invoke(this, EventArgs.Empty);
        }

    }
}
