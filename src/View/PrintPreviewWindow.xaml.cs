using IntraoralCamera.Model;
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace IntraoralCamera.View
{
    /// <summary>
    /// 打印预览: the document template, filled by the renderer, shown page by page; the viewer's
    /// print command prints it on the printer the user picks.
    /// </summary>
    public partial class PrintPreviewWindow : Window
    {
        private readonly Uri packageUri = new Uri("pack://printpreview" + Guid.NewGuid().ToString("N") + ".xps");
        private readonly XpsDocument xpsDocument;

        public PrintPreviewWindow(string template, object data, IDocumentRenderer renderer)
        {
            InitializeComponent();
            // The template is compiled into the program, e.g. "View/PrintDocument.xaml".
            FlowDocument doc = (FlowDocument)Application.LoadComponent(new Uri("/IntraoralCamera;component/" + template, UriKind.Relative));
            renderer.Render(doc, data);

            // Writing the document into an in-memory XPS package splits it into fixed pages.
            Package package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
            PackageStore.AddPackage(packageUri, package);
            xpsDocument = new XpsDocument(package, CompressionOption.NotCompressed, packageUri.AbsoluteUri);
            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
            writer.Write(((IDocumentPaginatorSource)doc).DocumentPaginator);
            docViewer.Document = xpsDocument.GetFixedDocumentSequence();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            xpsDocument.Close();
            PackageStore.RemovePackage(packageUri);
        }
    }
}
