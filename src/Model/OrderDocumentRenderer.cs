/*
 * Render casts the data to the print view model, then calls SetText once per named Run, each label
 * taking its text from Resource and each value from a model field, and finally appends one
 * 320-pixel-wide image per picture to the paragraph named picParagraph. Every name passed to
 * SetText, and the paragraph name, must exist in the document.
 */
using IntraoralCamera.View;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace IntraoralCamera.Model
{
    /// <summary>
    /// Fills View/PrintDocument.xaml from a PrinterPatientViewModel: the patient's fields under
    /// their localised labels, the print number, the description and each picture.
    /// </summary>
    public class OrderDocumentRenderer : IDocumentRenderer
    {
        public void Render(FlowDocument doc, object data)
        {
            // Any data that is not a PrinterPatientViewModel throws InvalidCastException here.
            PrinterPatientViewModel ppvModel = (PrinterPatientViewModel)data;
            SetText(doc, "txtTitle", Resource("LabResult"));
            SetText(doc, "labNo", Resource("LabNo"));
            SetText(doc, "txtNo", ppvModel.PrintNo.ToString());
            SetText(doc, "labName", Resource("HeaderName"));
            SetText(doc, "txtName", ppvModel.Name);
            SetText(doc, "labAge", Resource("HeaderAge"));
            SetText(doc, "txtAge", ppvModel.Age.ToString());
            SetText(doc, "labSex", Resource("HeaderSex"));
            // Sex 0 prints LabMale; every other value, 1 or otherwise, prints LabFemale.
            SetText(doc, "txtSex", Resource(ppvModel.Sex == 0 ? "LabMale" : "LabFemale"));
            SetText(doc, "labPhone", Resource("LabPhone"));
            SetText(doc, "txtPhone", ppvModel.Phone);
            SetText(doc, "labAddress", Resource("LabAddress"));
            SetText(doc, "txtAddress", ppvModel.Adress);
            SetText(doc, "labDescription", Resource("HeaderDescription"));
            SetText(doc, "txtDescription", ppvModel.Description);
            SetText(doc, "labImages", Resource("TBImagelist"));

            // Pictures go after the inlines the paragraph already holds, so rendering twice into
            // one document adds them again.
            Paragraph picParagraph = (Paragraph)doc.FindName("picParagraph");
            foreach (Picture picture in ppvModel.PicListBoxs)
            {
                // Read whole now, so the file is free again and the page can be laid out at once.
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                // The Uri needs an absolute path; a relative PicFullName throws
                // UriFormatException.
                bi.UriSource = new Uri(picture.PicFullName);
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                Image image = new Image { Source = bi, Width = 320, Margin = new Thickness(4) };
                picParagraph.Inlines.Add(new InlineUIContainer(image));
            }
        }

        private static void SetText(FlowDocument doc, string name, string text)
        {
            ((Run)doc.FindName(name)).Text = text ?? "";
        }

        private static string Resource(string key)
        {
            // TryFindResource gives null for a missing key, so ToString then throws
            // NullReferenceException.
            return Application.Current.TryFindResource(key).ToString();
        }
    }
}
