/*
 * Declares one contract: Render fills a given FlowDocument from an untyped data object, so any
 * implementation can build the document's content.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Printing;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;
using IntraoralCamera.BottonAction;

namespace IntraoralCamera.Model
{
    public interface IDocumentRenderer
    {
        void Render(FlowDocument doc, object data);
    }
}
