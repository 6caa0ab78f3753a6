/*
 * Lets the user draw ink marks over a picture and write the result as a JPEG, either over the
 * opened file or as a new file. The page is opened from a picture preview (ppp) or from a focus
 * preview with one of four slots (pfmp and contrlIndex). Which of the two references is non-null
 * decides which list, preview images and navigation each handler uses. Loading sizes the ink
 * canvas to the picture and hooks stroke tracking, which feeds the undo and redo stacks, while the
 * two combo handlers rebuild the pen from the shared colour and size. Saving renders the canvas to
 * disk, refreshes the shared picture list and previews, then navigates back.
 */
using IntraoralCamera.Model;
using IntraoralCamera.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using Evlarix.Common;

namespace IntraoralCamera.View
{
    /// <summary>
    /// FocusMarkView.xaml 的交互逻辑
    /// </summary>
    public partial class FocusMarkView : Page
    {
        /// <summary>
        /// Stroke batches removed by undo, newest on top; redo pops from here and adds them back to
        /// the canvas.
        /// </summary>
        private Stack<StrokeCollection> delList = new Stack<StrokeCollection>();
        /// <summary>
        /// Stroke batches in the order they were added to the canvas, newest on top; filled only by
        /// Strokes_StrokesChanged, so strokes that redo puts back land here again and can be undone
        /// once more.
        /// </summary>
        private Stack<StrokeCollection> tempList = new Stack<StrokeCollection>();
        private string imagePath;
        /// <summary>
        /// Which focus slot, 1 to 4, the picture came from; the picture-preview constructor sets 0,
        /// for which GetSelIndex yields 0.
        /// </summary>
        private int contrlIndex;
        /// <summary>
        /// Current pen size and colour, kept here so that each combo handler can rebuild the pen
        /// with the other setting unchanged.
        /// </summary>
        public int CurWidth = 5;
        public int CurHeight = 5;
        public Color CurColor = Colors.Red;
        /// <summary>
        /// Each constructor that takes an image path sets one of these; the handlers test ppp first
        /// and otherwise use pfmp.
        /// </summary>
        private PageFocusMarkPre pfmp;
        private PagePicPre ppp;

        public FocusMarkView()
        {
            // Unlike the other constructors, this one applies the shared page style and sets no
            // image path or caller.
            this.Style = (Style)Application.Current.Resources["WindowRectangleStyle"];
            InitializeComponent();
            double SW = 5;
            SW = SystemParameters.PrimaryScreenWidth;
        }

        public FocusMarkView(string strImagePath, PagePicPre ppp)
        {
            InitializeComponent();
            double SW = 5;
            SW = SystemParameters.PrimaryScreenWidth;
            imagePath = strImagePath;
            contrlIndex = 0;
            this.ppp = ppp;
        }
        public FocusMarkView(string strImagePath, int contrlIndex, PageFocusMarkPre pfmp)
        {
            InitializeComponent();
            double SW = 5;
            SW = SystemParameters.PrimaryScreenWidth;
            imagePath = strImagePath;
            this.contrlIndex = contrlIndex;
            this.pfmp = pfmp;            
            // Records the four focus images as they were when marking started; BtnSave_Click
            // replaces the record of every slot showing the saved picture with the reloaded
            // bitmap.
            MainWindow.pfmp_oldSource1 = pfmp.focus1.Source;
            MainWindow.pfmp_oldSource2 = pfmp.focus2.Source;
            MainWindow.pfmp_oldSource3 = pfmp.focus3.Source;
            MainWindow.pfmp_oldSource4 = pfmp.focus4.Source;
        }

        #region 事件处理
        /// <summary>
        /// 撤销笔划
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUndo_Click(object sender, RoutedEventArgs e)
        {
            // Removing strokes raises StrokesChanged with nothing added, so undo does not push the
            // batch back onto tempList.
            if (tempList.Count > 0)
            {
                StrokeCollection temp = tempList.Pop();
                delList.Push(temp);
                this.inkCanv.Strokes.Remove(temp);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // IgnoreImageCache with OnLoad reads the whole file now and releases it, so
                // SaveFile can later overwrite the same path and a reload shows new content rather
                // than a cached copy.
                BitmapFrame bf = BitmapFrame.Create(new Uri(this.imagePath), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                this.bgImage.Source = bf;
                // The canvas takes the bitmap's size in device-independent units, which SaveFile
                // later renders back to pixels at 96 DPI.
                this.inkCanv.Width = bf.Width;
                this.inkCanv.Height = bf.Height;
                bf = null;
            }
            catch (Exception ex)
            {
                // On a load failure the user is sent back to whichever page opened this one.
                MessageBox.Show(ex.Message);
                if (ppp != null)
                {
                    ppp.mainWin.Page.NavigationService.GoBack();
                }
                else
                {
                    pfmp.mainWin.Page.NavigationService.GoBack();
                }
            }
            // Hooked after loading, so every later batch of added strokes, drawn or restored, is
            // pushed onto tempList.
            inkCanv.Strokes.StrokesChanged += Strokes_StrokesChanged;
            // The colour list is rebuilt without the Transparent entry into a fixed array of 140
            // slots, and slots past the last colour stay null. Entries after Transparent move down
            // one place, so index 113 below refers to the filtered order.
            PropertyInfo[] pis = new PropertyInfo[140];
            int i = 0;
            foreach (object o in combColor.ItemsSource)
            {
                if (o is PropertyInfo)
                {
                    PropertyInfo p = (PropertyInfo)o;
                    if (p.Name != "Transparent")
                    {
                        pis[i] = p;
                        i++;
                    }
                }
            }
            combColor.ItemsSource = pis;
            // Setting these indexes raises the selection handlers, which build the initial pen.
            combColor.SelectedIndex = 113;
            combSize.SelectedIndex = 4;
        }

        private void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            if (e.Added.Count > 0)
            {
                // e.Added is kept as one batch, so one undo removes everything added in a single
                // change, such as a whole stroke or a restored batch.
                tempList.Push(e.Added);
            }
        }

        /// <summary>  
        /// 重做笔划(恢复被撤销的笔划)  
        /// </summary>  
        /// <param name="sender"></param>  
        /// <param name="e"></param>  
        private void BtnRestore_Click(Object sender, RoutedEventArgs e)
        {
            if (delList.Count > 0)
            {
                StrokeCollection st = delList.Pop();
                // Adding raises StrokesChanged, which pushes this batch back onto tempList.
                inkCanv.Strokes.Add(st);
            }
        }

        private void CombColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The new attributes are assigned first and filled afterwards; the canvas holds the
            // same object, so the later settings still take effect.
            DrawingAttributes da = new DrawingAttributes();
            inkCanv.DefaultDrawingAttributes = da;
            ComboBox combColor = (ComboBox)sender;
            PropertyInfo pi = (PropertyInfo)combColor.SelectedItem;
            // The selected item is a colour property, and its name is turned into a Color by the
            // colour converter.
            CurColor = (Color)ColorConverter.ConvertFromString(pi.Name);
            da.Color = CurColor;
            da.Width = CurWidth;
            da.Height = CurHeight;
        }

        private void CombSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combSize = (ComboBox)sender;
            Lines lin = (Lines)combSize.SelectedItem;
            DrawingAttributes da = new DrawingAttributes();
            inkCanv.DefaultDrawingAttributes = da;
            // Width and height both take the item's Height, so the pen tip is as wide as it is
            // tall.
            CurWidth = lin.Height;
            CurHeight = lin.Height;
            da.Color = CurColor;
            da.Width = CurWidth;
            da.Height = CurHeight;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            Picture picture = new Picture();
            // Used only by the focus branch; the picture-preview branch finds its own index below.
            int selIndex = GetSelIndex();
            if (ppp != null)
            {
                // Previous/Next may have moved the picture view on since it opened, so the list
                // entry is found by the name of the file that was marked here.
                string markedName = Path.GetFileName(new Uri(imagePath).LocalPath);
                selIndex = ppp.mainWin.mainViewModel.PicListBoxs.ToList().FindIndex(p => p.PicName == markedName);
                picture = ppp.mainWin.mainViewModel.PicListBoxs[selIndex];
                ppp.picture = picture;
                // A failed save returns here and stays on this page, so the marks remain and the
                // user can try again.
                if (!this.SaveFile(picture.PicFullName))
                    return;
                // The list entry is removed and put back in its place after the file is rewritten,
                // so its thumbnail is read again, and the preview is then reloaded from disk to
                // show the marked image.
                ppp.mainWin.mainViewModel.PicListBoxs.RemoveAt(selIndex);
                ppp.mainWin.mainViewModel.PicListBoxs.Insert(selIndex, picture);
                Thread.Sleep(10);
                BitmapFrame bf = BitmapFrame.Create(new Uri(picture.PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                ppp.PicPre.Source = bf;
            }
            else if (pfmp != null)
            {
                try
                {
                    picture.PicName = pfmp.mainWin.mainViewModel.PicListBoxs[selIndex].PicName;
                    picture.PicFullName = pfmp.mainWin.mainViewModel.PicListBoxs[selIndex].PicFullName;
                    if (!this.SaveFile(picture.PicFullName))
                        return;
                    // Put back in its place, so the stored focus indexes still point at their
                    // pictures.
                    pfmp.mainWin.mainViewModel.PicListBoxs.RemoveAt(selIndex);
                    pfmp.mainWin.mainViewModel.PicListBoxs.Insert(selIndex, picture);
                    Thread.Sleep(10);
                    BitmapFrame bf = BitmapFrame.Create(new Uri(picture.PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                    // Each slot is checked separately, since more than one slot may hold the same
                    // list index; every match gets the new bitmap and its recorded source.
                    if (selIndex == pfmp.mainWin.mainViewModel.FocusSelectIndex1)
                    {
                        pfmp.focus1.Source = bf;
                        MainWindow.pfmp_oldSource1 = bf;
                    }
                    if (selIndex == pfmp.mainWin.mainViewModel.FocusSelectIndex2)
                    {
                        pfmp.focus2.Source = bf;
                        MainWindow.pfmp_oldSource2 = bf;
                    }
                    if (selIndex == pfmp.mainWin.mainViewModel.FocusSelectIndex3)
                    {
                        pfmp.focus3.Source = bf;
                        MainWindow.pfmp_oldSource3 = bf;
                    }
                    if (selIndex == pfmp.mainWin.mainViewModel.FocusSelectIndex4)
                    {
                        pfmp.focus4.Source = bf;
                        MainWindow.pfmp_oldSource4 = bf;
                    }
                }
                catch (Exception ex)
                {
                    // Errors after a successful save are shown, but the code below still leads
                    // back to the previous page.
                    MessageBox.Show(ex.Message);
                }
            }
            // Reached after a successful save in either branch; leaving returns to whichever page
            // opened this one.
            if (ppp != null)
            {
                ppp.mainWin.Page.NavigationService.GoBack();
            }
            else
            {
                pfmp.mainWin.Page.NavigationService.GoBack();
            }
        }


        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (ppp != null)
            {
                // Save As leaves the opened file untouched and writes a new file named by
                // CreatFileName in the current user's picture folder; CreateDirectory does nothing
                // if the folder exists.
                string imageSavePath = CommonFun.GetCurUserPicPath(ppp.mainWin.mainViewModel.Id, ppp.mainWin.mainViewModel.Name);
                Directory.CreateDirectory(imageSavePath);
                Picture picture = new Picture();
                picture.PicName = CommonFun.CreatFileName(".jpg");
                picture.PicFullName = imageSavePath + "\\" + picture.PicName;
                if (!this.SaveFile(picture.PicFullName))
                    return;
                // The new picture goes to the front of the list and the preview switches to it.
                ppp.mainWin.mainViewModel.PicListBoxs.Insert(0, picture);
                BitmapFrame bf = BitmapFrame.Create(new Uri(picture.PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                ppp.PicPre.Source = bf;
            }
            else
            {
                string imageSavePath = CommonFun.GetCurUserPicPath(pfmp.mainWin.mainViewModel.Id, pfmp.mainWin.mainViewModel.Name);
                Directory.CreateDirectory(imageSavePath);
                Picture picture = new Picture();
                picture.PicName = CommonFun.CreatFileName(".jpg");
                picture.PicFullName = imageSavePath + "\\" + picture.PicName;
                if (!this.SaveFile(picture.PicFullName))
                    return;
                pfmp.mainWin.mainViewModel.PicListBoxs.Insert(0, picture);
                BitmapFrame bf = BitmapFrame.Create(new Uri(picture.PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                // Inserting at index 0 shifts each existing entry down one, so every set focus
                // index moves too; -1 marks an empty slot and is left alone. Example: a slot at 3
                // becomes 4 and still names the same picture.
                if (pfmp.mainWin.mainViewModel.FocusSelectIndex1 != -1)
                    pfmp.mainWin.mainViewModel.FocusSelectIndex1++;
                if (pfmp.mainWin.mainViewModel.FocusSelectIndex2 != -1)
                    pfmp.mainWin.mainViewModel.FocusSelectIndex2++;
                if (pfmp.mainWin.mainViewModel.FocusSelectIndex3 != -1)
                    pfmp.mainWin.mainViewModel.FocusSelectIndex3++;
                if (pfmp.mainWin.mainViewModel.FocusSelectIndex4 != -1)
                    pfmp.mainWin.mainViewModel.FocusSelectIndex4++;
            }
            if (ppp != null)
            {
                ppp.mainWin.Page.NavigationService.GoBack();
            }
            else
            {
                pfmp.mainWin.Page.NavigationService.GoBack();
            }
        }

        private bool SaveFile(string filePath)
        {
            try
            {
                // FileMode.Create replaces any existing file, which is how Save overwrites the
                // marked picture.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    // At 96 DPI one device-independent unit is one pixel, so a canvas laid out at
                    // 1280 by 720 yields a 1280 by 720 image, and the casts drop any fraction.
                    // What is written is the rendered canvas, marks included.
                    RenderTargetBitmap render = new RenderTargetBitmap((int)inkCanv.ActualWidth, (int)inkCanv.ActualHeight, 96, 96, PixelFormats.Default);
                    render.Render(inkCanv);
                    // The pictures are .jpg files, so the content is JPEG too.
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(render));
                    encoder.Save(fs);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and shown, and false tells the callers not to reload or list
                // the path.
                Evlarix.Common.Log.Error(ex.Message);
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }
        private int GetSelIndex()
        {
            int selIndex = 0;
            // Values 1 to 4 pick the matching focus index from the view model; any other value,
            // including 0 from the picture-preview constructor, returns 0.
            switch (contrlIndex)
            {
                case 1:
                    selIndex = pfmp.mainWin.mainViewModel.FocusSelectIndex1;
                    break;
                case 2:
                    selIndex = pfmp.mainWin.mainViewModel.FocusSelectIndex2;
                    break;
                case 3:
                    selIndex = pfmp.mainWin.mainViewModel.FocusSelectIndex3;
                    break;
                case 4:
                    selIndex = pfmp.mainWin.mainViewModel.FocusSelectIndex4;
                    break;
                default:
                    break;
            }
            return selIndex;
        }
        /// <summary>
        /// Leaves without writing any file.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (ppp != null)
            {
                ppp.mainWin.Page.NavigationService.GoBack();
            }
            else
            {
                pfmp.mainWin.Page.NavigationService.GoBack();
            }
        }
        #endregion
    }
}
