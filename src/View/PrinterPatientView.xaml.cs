/*
 * Shows one patient's details and a set of chosen pictures, and lets the user preview and print
 * them, save the patient and a print record, reopen or delete earlier print records, and export
 * the data to a Word file. The constructor copies the patient's fields from the patient manager
 * view model into this window's own view model, and the controls work on that copy. DoSave writes
 * the copy back to the patient manager window's view model and to the store through CommonFun, and
 * also to the main window's view model when that window shows the same patient. It then adds a
 * print record holding the picture paths, which a double-click on the history list can load again.
 */
using IntraoralCamera.Model;
using Evlarix.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.IO;
using System.Windows.Media.Animation;


namespace IntraoralCamera.View
{
    /// <summary>
    /// PrinterPatientView.xaml 的交互逻辑
    /// </summary>
    public partial class PrinterPatientView : Window
    {
        /// <summary>
        /// Static, so every instance shares it, and each new window overwrites it in its
        /// constructor. DoSave reads it to compare the edited patient with the one the main window
        /// shows.
        /// </summary>
        public static MainWindow RootWindow;
        /// <summary>
        /// Static and shared like RootWindow; DoSave reads its DataContext and refreshes its
        /// patient list.
        /// </summary>
        public static PatientManagerView PatientWindow;
        /// <summary>
        /// Working copy of the patient shown here; edits stay in it until DoSave copies them out.
        /// </summary>
        private PrinterPatientViewModel ppvModel;
        private PatientManagerViewModel pmvModel;
        public static System.Diagnostics.Process proc = null;

        /// <summary>
        /// The style is set before InitializeComponent so the window is built with the rectangle
        /// window template that InitializeStyleOrEvent searches later.
        /// </summary>
        public PrinterPatientView(Window rootWindow, Window patientWindow, PatientManagerViewModel pmv)
        {
            //更新窗口风格
            this.Style = (Style)Application.Current.Resources["WindowRectangleStyle"];

            InitializeComponent();

            // The template's buttons can only be found once the template is applied, so wiring
            // waits for Loaded.
            this.Loaded += (a, b) =>
            {
                this.InitializeStyleOrEvent();
            };


            // DataContext must already hold a PrinterPatientViewModel when InitializeComponent
            // returns, otherwise the assignments below throw.
            ppvModel = this.DataContext as PrinterPatientViewModel;
            pmvModel = pmv;
            // A direct cast, so any other window type throws here, while a non-MainWindow root
            // only leaves RootWindow null.
            PatientWindow = (PatientManagerView)patientWindow;
            RootWindow = rootWindow as MainWindow;

            // Fields are copied one by one, so the two view models stay separate objects and a
            // change here leaves pmvModel untouched.
            ppvModel.Id = pmvModel.Id;
            ppvModel.Age = pmvModel.Age;
            ppvModel.Name = pmvModel.Name;
            ppvModel.Sex = pmvModel.Sex;
            ppvModel.Phone = pmvModel.Phone;
            ppvModel.Adress = pmvModel.Adress;
            ppvModel.CreatLTime = pmvModel.CreatLTime;
            ppvModel.Description = pmvModel.Description;

            // Each window starts with empty picture and history lists; PrintHistoriesInit fills
            // the history.
            ppvModel.PicListBoxs = new ObservableCollection<Picture>();
            ppvModel.PrintHistories = new ObservableCollection<PrintHistory>();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //打印历史
            this.PrintHistoriesInit();
        }
        //打印历史
        private void PrintHistoriesInit()
        {
            // The PrintHistory object is built only to read its PatientId back, so the lookup is
            // by pmvModel.Id.
            List<PrintHistory> phs = CommonFun.GetPrintHistoryByPid(new PrintHistory()
            {
                PatientId = this.pmvModel.Id
            }.PatientId);

            // Clearing and refilling keeps the same collection instance, so anything bound to it
            // sees the new items.
            this.ppvModel.PrintHistories.Clear();
            foreach (var item in phs)
            {
                this.ppvModel.PrintHistories.Add(item);
            }
        }

        //初始化通用样式
        public void InitializeStyleOrEvent()
        {
            // FindName with this window as templated parent returns the named parts of its applied
            // template, which is why this runs from Loaded.
            ControlTemplate ct = (ControlTemplate)Application.Current.Resources["WindowControlRectangleTemplate"];

            ((Button)ct.FindName("btnMin", this)).Click += (a, b) =>
            {
                this.WindowState = WindowState.Minimized;
            };

            ((Button)ct.FindName("btnClose", this)).Click += (a, b) =>
            {
                this.Close();
            };

            ((TextBlock)ct.FindName("txtTile", this)).Text = Application.Current.TryFindResource("PatientPrinterTittle").ToString();
        }

        private delegate void DoPrintMethod(PrintDialog pdlg, DocumentPaginator paginator);

        private void DoPrint(PrintDialog pdlg, DocumentPaginator paginator)
        {
            pdlg.PrintDocument(paginator, "Order Document");
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The preview is modal, so DialogResult is set only after it closes; setting it closes
            // this window and needs this window to have been opened with ShowDialog.
            PrintPreviewWindow printPreview = new PrintPreviewWindow("View/PrintDocument.xaml",
                ppvModel, new OrderDocumentRenderer());
            printPreview.Owner = this;
            printPreview.ShowInTaskbar = false;
            printPreview.ShowDialog();
            this.DialogResult = true;
        }

        private void BtnUpdatePrint_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as BtnPrint_Click, and it stays disabled until a history record has been
            // loaded by a double-click.
            PrintPreviewWindow printPreview = new PrintPreviewWindow("View/PrintDocument.xaml",
                ppvModel, new OrderDocumentRenderer());
            printPreview.Owner = this;
            printPreview.ShowInTaskbar = false;
            printPreview.ShowDialog();
            this.DialogResult = true;
        }

        //清空
        private void BtnAddFile_Click(object sender, RoutedEventArgs e)
        {
            // Resets only the picture list and description; the history list and the loaded
            // PrintNo stay as they are.
            this.ppvModel.PicListBoxs.Clear();
            this.ppvModel.Description = "";
        }

        //打开图片
        private void BtnAddPic_Click(object sender, RoutedEventArgs e)
        {
            // The patient's picture folder is created so the dialog can open there, and a failure
            // is logged while the dialog still opens.
            string dir = CommonFun.GetCurUserPicPath(ppvModel.Id, ppvModel.Name);
            try
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }

            System.Windows.Forms.OpenFileDialog f = new System.Windows.Forms.OpenFileDialog();
            f.InitialDirectory = dir;
            f.Filter = "file(*.jpg,*.png,*.jpeg,*.bmp,*.gif)|*.jpg;*.png;*.jpeg;*.bmp;*.gif";
            f.FilterIndex = 1;
            f.RestoreDirectory = true;
            f.Multiselect = true; //可多选
            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only files that still exist are added, and nothing checks for duplicates, so
                // picking a file already in the list adds it a second time.
                for (int i = 0; i < f.FileNames.Length; i++)
                {
                    Picture p = new Picture();
                    p.PicFullName = f.FileNames[i].ToString();
                    if (System.IO.File.Exists(p.PicFullName))
                    {
                        p.PicName = CommonFun.GetFileNameFromPath(p.PicFullName);
                        this.ppvModel.PicListBoxs.Add(p);
                    }
                }
            }

        }
        //图片项删除
        private void DeletePicItem_Click(object sender, MouseButtonEventArgs e)
        {
            // The clicked Image is bound to its Picture, and Remove takes out the first matching
            // entry.
            var img1 = (Picture)((Image)sender).DataContext;
            this.ppvModel.PicListBoxs.Remove(img1);
        }
        //双击某个打印记录项则显示此次打印所涉及的文件
        private void PrintHistories_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on empty space leaves nothing selected, so the handler returns
            // without changing the view.
            PrintHistory ph1 = (PrintHistory)((ListView)sender).SelectedValue;
            if (ph1 == null) return;
            this.btnUpdatePrint.IsEnabled = true;
            string ps = ph1.Picpathes;
            // Saved paths end with a comma, so "a.jpg,b.jpg," splits into "a.jpg", "b.jpg" and "",
            // and the empty entry fails File.Exists below and is skipped.
            string[] pstr = ps.Split(new char[] { ',' });
            // The loaded record's number and description replace the current ones; pictures whose
            // files are gone are left out.
            this.ppvModel.PrintNo = ph1.No;
            this.ppvModel.Description = ph1.Description;
            this.ppvModel.PicListBoxs.Clear();
            for (int i = 0; i < pstr.Length; i++)
            {
                Picture p = new Picture();
                p.PicFullName = pstr[i];
                if (System.IO.File.Exists(p.PicFullName))
                {
                    p.PicName = CommonFun.GetFileNameFromPath(pstr[i]);
                    this.ppvModel.PicListBoxs.Add(p);
                }
            }
        }

        //删除打印历史
        private void BtnDelPrintHistory_Click(object sender, RoutedEventArgs e)
        {
            // The record is dropped from the list and the store before the PDF is touched, so an
            // error deleting the file is only logged and the record stays gone.
            PrintHistory ph1 = (PrintHistory)((Button)sender).DataContext;
            this.ppvModel.PrintHistories.Remove(ph1);
            CommonFun.DelPrintHistory(ph1);
            //删除打印的pdf
            try
            {
                // The PDF name is the record number plus ".pdf", appended directly to the
                // patient's print history path.
                string path_doc = CommonFun.GetCurUserPrintHistoryPath(ph1.PatientId, ppvModel.Name) + ph1.No + ".pdf";
                if (System.IO.File.Exists(path_doc))
                {
                    System.IO.File.Delete(path_doc);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Checks name, age and phone in that order and stops at the first failure after showing
        /// its message. The checks read the text boxes, while the values saved come from ppvModel.
        /// </summary>
        private void DoSave()
        {
            // Only an exactly empty name is rejected; a name of spaces passes.
            if (this.txtName.Text == "")
            {
                try
                {
                    System.Windows.MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgNameVerify").ToString()));
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
                return;
            }

            // The age must be digits only that fit an int, so an empty age is rejected.
            System.Text.RegularExpressions.Regex r = new Regex("^[\\d]+$");
            try
            {
                if (!r.IsMatch(this.txtAge.Text) || !int.TryParse(this.txtAge.Text, out _))
                {
                    System.Windows.MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgAgeVerify").ToString()));
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            // The phone must start and end with a digit and have at least three characters of
            // digits or dashes, e.g. "138-0000" passes, while "12" and "-123" fail.
            r = new System.Text.RegularExpressions.Regex("^[\\d]+[\\d-]+[\\d]+$");
            // For example "138-0000" passes while "12" and "-123" show the phone message and stop
            // the save.
            string str = this.txtPhone.Text;

            if (!r.IsMatch(str))
            {
                try
                {
                    System.Windows.MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgPhoneVerify").ToString()));
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
                return;
            }

            // Id of the patient the main window currently shows.
            int id_root = ((MainViewModel)RootWindow.DataContext).Id;
            PatientManagerViewModel pmv1 = PatientWindow.DataContext as PatientManagerViewModel;
            // Writes the edited copy into the patient manager window's view model and then
            // persists that object.
            pmv1.Id = ppvModel.Id;
            pmv1.Name = ppvModel.Name;
            pmv1.Age = ppvModel.Age;
            pmv1.Sex = ppvModel.Sex;
            pmv1.Description = ppvModel.Description;
            pmv1.Phone = ppvModel.Phone;
            pmv1.Adress = ppvModel.Adress;
            pmv1.CreatLTime = ppvModel.CreatLTime;
            CommonFun.UpdatePatientMVM(pmv1);

            // The main window's fields are refreshed only when it shows this same patient;
            // CreatLTime is not copied there.
            if (id_root == pmv1.Id)
            {
                MainViewModel mainvm = (MainViewModel)RootWindow.DataContext;
                mainvm.Description = pmv1.Description;
                mainvm.Age = pmv1.Age;
                mainvm.Name = pmv1.Name;
                mainvm.Sex = pmv1.Sex;
                mainvm.Phone = pmv1.Phone;
                mainvm.Adress = pmv1.Adress;
            }
            // Reloads the patient list so the edited values appear in the patient manager window.
            PatientWindow.PatientListInit();

            //打印记录入库

            PrintHistory ph = new PrintHistory();
            ph.Description = this.ppvModel.Description;
            ph.PatientId = ppvModel.Id;
            // The new record gets the number CommonFun.GetMaxNO returns for this patient.
            ph.No = CommonFun.GetMaxNO(ppvModel.Id);
            StringBuilder sb = new StringBuilder();
            // Each path is followed by a comma, so pictures a.jpg and b.jpg give "a.jpg,b.jpg,"
            // and an empty list gives "".
            for (int i = 0; i < ppvModel.PicListBoxs.Count; i++)
            {
                sb.Append(ppvModel.PicListBoxs[i].PicFullName);
                sb.Append(',');
            }
            ph.Picpathes = sb.ToString();
            CommonFun.AddPrintHistory(ph);
            // Reloads the history from the store so the new record shows up.
            this.PrintHistoriesInit();
        }
        //保存
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            DoSave();
        }

        //另存为Word doc
        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // The patient's document folder is created first so the save dialog can open there.
            string path = CommonFun.GetCurUserDocPath(ppvModel.Id, ppvModel.Name);
            try
            {
                System.IO.Directory.CreateDirectory(path);
                System.Windows.Forms.SaveFileDialog f = new System.Windows.Forms.SaveFileDialog();
                f.InitialDirectory = path;
                f.Filter = "file(*.doc,*.docx)|*.doc;*.docx;";
                f.FilterIndex = 1;
                f.RestoreDirectory = true;
                // The suggested file name comes from CommonFun.CreatFileName with an empty
                // argument.
                f.FileName = CommonFun.CreatFileName("");
                if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The template is read from the application's resources on every export, so
                    // the user's chosen file receives a filled copy and the template itself is
                    // never changed.
                    using (var document = Xceed.Words.NET.DocX.Load(new StreamReader(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/template.docx", UriKind.Absolute)).Stream).BaseStream))
                    {
                        var table = document.Tables.FirstOrDefault(t => t.TableCaption == "GROCERY_LIST");
                        // Without a table captioned GROCERY_LIST, only a console message is
                        // written and the unfilled template is still saved.
                        if (table == null)
                        {
                            Console.WriteLine("\tError, couldn't find table with caption GROCERY_LIST in current document.");
                        }
                        else if (table.RowCount > 1)
                        {
                            table.Rows[0].Cells[0].ReplaceText("{LabResult}", Application.Current.TryFindResource("LabResult").ToString());
                            table.Rows[1].Cells[0].ReplaceText("{HeaderName}", Application.Current.TryFindResource("HeaderName").ToString());
                            table.Rows[1].Cells[1].ReplaceText("{name}", ppvModel.Name);
                            table.Rows[1].Cells[2].ReplaceText("{HeaderAge}", Application.Current.TryFindResource("HeaderAge").ToString());
                            table.Rows[1].Cells[3].ReplaceText("{age}", ppvModel.Age.ToString());
                            table.Rows[1].Cells[4].ReplaceText("{HeaderSex}", Application.Current.TryFindResource("HeaderSex").ToString());
                            object objMale = this.TryFindResource("LabMale");
                            object objFemale = this.TryFindResource("LabFemale");
                            // Sex 0 gives the male label and any other value the female label,
                            // both looked up from this window's resources.
                            table.Rows[1].Cells[5].ReplaceText("{sex}", ppvModel.Sex == 0 ? objMale.ToString() : objFemale.ToString());
                            table.Rows[2].Cells[0].ReplaceText("{HeaderPhone}", Application.Current.TryFindResource("LabPhone").ToString());
                            table.Rows[2].Cells[1].ReplaceText("{phone}", ppvModel.Phone);
                            table.Rows[2].Cells[2].ReplaceText("{HeaderAddress}", Application.Current.TryFindResource("LabAddress").ToString());
                            table.Rows[2].Cells[3].ReplaceText("{address}", ppvModel.Adress);
                            table.Rows[3].Cells[0].ReplaceText("{HeaderDescription}", Application.Current.TryFindResource("HeaderDescription").ToString());
                            // A null description is written as an empty string.
                            table.Rows[3].Cells[1].ReplaceText("{Description}", ppvModel.Description == null ? "" : ppvModel.Description);
                            table.Rows[4].Cells[0].ReplaceText("{TBImagelist}", Application.Current.TryFindResource("TBImagelist").ToString());
                            // Pictures go into row 4, cell 1, first paragraph, in list order.
                            for (int i = 0; i < this.ppvModel.PicListBoxs.Count; i++)
                            {
                                // Every picture is added as "image/jpeg", whatever its extension,
                                // at a fixed size of 120 by 210. The file is closed once it is in
                                // the document.
                                using (var picStream = new System.IO.FileStream(this.ppvModel.PicListBoxs[i].PicFullName, FileMode.Open, FileAccess.Read))
                                {
                                    Xceed.Words.NET.Picture h1 = document.AddImage(picStream, "image/jpeg").CreatePicture(120, 210);
                                    table.Rows[4].Cells[1].Paragraphs[0].AppendPicture(h1);
                                }
                            }
                        }
                        // Saving happens after the table check, so it runs whether or not the
                        // table was found.
                        document.SaveAs(f.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a picture file that has gone or an output file that cannot
                // be written, is logged and shown to the user, and no file is saved.
                Log.Error(ex.Message);
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
