/*
 * Serves as the binding source for the main window: every property setter stores its value and
 * raises PropertyChanged with the property's own name so bound controls refresh. Patient
 * properties read and write through one Patient object loaded in the constructor, the picture name
 * properties go through a separate Picture object, and the remaining properties hold window state
 * in private fields: the two media collections, four thumbnail names, four focus-box names and
 * indices, the current video, the version and an avatar image. No setter compares old and new
 * values, so assigning the same value still notifies.
 */
using IntraoralCamera.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace IntraoralCamera
{
    /// <summary>
    /// 类名：MainViewModel
    /// 功能： MainWindow.xaml的模型
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 病人信息类
        /// </summary>
        Patient patient;
        /// <summary>
        /// 照片类
        /// </summary>
        Picture picture;
        /// <summary>
        /// 视频类
        /// </summary>
        Video video;
        /// <summary>
        /// 性别 Id : 1男，2女
        /// </summary>
        Dictionary<int, string> sexDic;
        /// <summary>
        /// 当前照片集
        /// </summary>
        ObservableCollection<Picture> picListBoxs;
        /// <summary>
        /// 当前视频集
        /// </summary>
        ObservableCollection<Video> videoListBoxs;

        /// <summary>
        /// Raised by RaisePropertyChanged after every property assignment; WPF bindings match on
        /// the name passed, so each string literal must equal its property name exactly, and
        /// renaming a property means updating that string too.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 获取前四张图片
        /// </summary>
        string picName1;
        string picName2;
        string picName3;
        string picName4;
        /// <summary>
        /// 聚焦框名称
        /// </summary>
        string focusName1;
        string focusName2;
        string focusName3;
        string focusName4;
        /// <summary>
        /// 聚焦框选中状态
        /// </summary>
        int focusSelectIndex1 = -1;
        /// <summary>
        /// Like the first, these start at -1, the value WPF selectors use for no selected item,
        /// while the picture and video indices below start at 0.
        /// </summary>
        int focusSelectIndex2 = -1;
        int focusSelectIndex3 = -1;
        int focusSelectIndex4 = -1;
        /// <summary>
        /// 图片、视频选中状态
        /// </summary>
        int curPicSelectIndex;
        /// <summary>
        /// curVideoSelectIndex, like curPicSelectIndex, has no initializer, so both start at 0,
        /// which points at the first item rather than at no selection.
        /// </summary>
        int curVideoSelectIndex;
        /// <summary>
        ///当前播放视频名称
        /// </summary>
        string curPlayVideoFullName;
        /// <summary>
        /// 版本号
        /// </summary>
        string version;
        /// <summary>
        /// 病人头像图标
        /// </summary>
        BitmapImage bitmapImage;
        /// <summary>
        /// Loads the patient with ID 1000 as the initial record; every patient property
        /// dereferences this object, so it must be non-null before bindings first read them. The
        /// Picture made here is a new object of its own, not an item of PicListBoxs.
        /// </summary>
        public MainViewModel()
        {
            patient = CommonFun.GetPatientByID(1000);
            video = new Video();
            picture = new Picture();
        }
       
        /// <summary>
        ///当前病人Id (隐藏)
        /// </summary>
        public int NewId
        {
            // NewId and Id share patient.Id; each setter raises only its own name, so a binding to
            // Id is not told when NewId changes, and the reverse.
            get { return patient.Id; }
            set
            {
                patient.Id = value;
                RaisePropertyChanged("NewId");
            }
        }
        /// <summary>
        ///  当前病人ID
        /// </summary>
        public int Id
        {
            get { return patient.Id; }
            set
            {
                patient.Id = value;
                RaisePropertyChanged("Id");
            }
        }
        /// <summary>
        ///  当前病人姓名
        /// </summary>
        public string Name
        {
            get { return patient.Name; }
            set
            {
                patient.Name = value;
                RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// 当前病人性别
        /// </summary>
        public int Sex
        {
            get { return patient.Sex; }
            set
            {
                // Any int is stored as is; nothing here checks the value against the keys of
                // SexDic.
                patient.Sex = value;
                RaisePropertyChanged("Sex");
            }
        }
        /// <summary>
        /// 当前病人年龄
        /// </summary>
        public int Age
        {
            get { return patient.Age; }
            set
            {
                patient.Age = value;
                RaisePropertyChanged("Age");
            }
        }
        /// <summary>
        ///  当前病人备注
        /// </summary>
        public string Description
        {
            get { return patient.Description; }
            set
            {
                patient.Description = value;
                RaisePropertyChanged("Description");
            }
        }
        /// <summary>
        /// 当前病人电话
        /// </summary>
        public string Phone
        {
            get { return patient.Phone; }
            set
            {
                patient.Phone = value;
                RaisePropertyChanged("Phone");
            }
        }
        /// <summary>
        /// 当前病人住址
        /// </summary>
        public string Adress
        {
            get { return patient.Adress; }
            set
            {
                patient.Adress = value;
                RaisePropertyChanged("Adress");
            }
        }
        public string CreatLTime
        {
            // Both creation-time values are plain strings on the patient, stored and returned
            // without parsing or format checks.
            get { return patient.CreatLTime; }
            set
            {
                patient.CreatLTime = value;
                RaisePropertyChanged("CreatLTime");
            }
        }
        public string CreatSTime
        {
            get { return patient.CreatSTime; }
            set
            {
                patient.CreatSTime = value;
                RaisePropertyChanged("CreatSTime");
            }
        }
        public string PicName
        {
            get { return picture.PicName; }
            set
            {
                // Writes to the constructor's Picture, so no item in PicListBoxs is changed by
                // this setter.
                picture.PicName = value;
                RaisePropertyChanged("PicName");
            }
        }
        public string PicFullName
        {
            get { return picture.PicFullName; }
            set
            {
                picture.PicFullName = value;
                RaisePropertyChanged("PicFullName");
            }
        }
        /// <summary>
        /// 病人性别字典集
        /// </summary>
        public Dictionary<int, string> SexDic
        {
            get { return sexDic; }
            set
            {
                sexDic = value;
                RaisePropertyChanged("SexDic");
            }
        }
        /// <summary>
        /// 当前图片集
        /// </summary>
        public ObservableCollection<Picture> PicListBoxs
        {
            get { return picListBoxs; }
            set
            {
                // Only replacing the whole collection raises PicListBoxs here; adds and removes
                // inside it are reported by the ObservableCollection itself, so bound lists update
                // either way.
                picListBoxs = value;
                RaisePropertyChanged("PicListBoxs");
            }
        }
        /// <summary>
        /// 当前视频集
        /// </summary>
        public ObservableCollection<Video> VideoListBoxs
        {
            get { return videoListBoxs; }
            set
            {
                // As with PicListBoxs, assign a new collection to rebind or edit the existing one
                // in place.
                videoListBoxs = value;
                RaisePropertyChanged("VideoListBoxs");
            }
        }
        /// <summary>
        /// 当前字图片集前4张图
        /// </summary>
        public string PicName1
        {
            get { return picName1; }
            set
            {
                // Each of the four thumbnail slots has its own field and change name, so filling
                // them means four separate assignments; setting PicName1 through PicName4 raises
                // four events.
                picName1 = value;
                RaisePropertyChanged("PicName1");
            }
        }
        public string PicName2
        {
            get { return picName2; }
            set
            {
                picName2 = value;
                RaisePropertyChanged("PicName2");
            }
        }
        public string PicName3
        {
            get { return picName3; }
            set
            {
                picName3 = value;
                RaisePropertyChanged("PicName3");
            }
        }
        public string PicName4
        {
            get { return picName4; }
            set
            {
                picName4 = value;
                RaisePropertyChanged("PicName4");
            }
        }
        /// <summary>
        /// 当前聚焦框名称
        /// </summary>
        public string FocusName1
        {
            get { return focusName1; }
            set
            {
                focusName1 = value;
                RaisePropertyChanged("FocusName1");
            }
        }

        public string FocusName2
        {
            get { return focusName2; }
            set
            {
                focusName2 = value;
                RaisePropertyChanged("FocusName2");
            }
        }

        public string FocusName3
        {
            get { return focusName3; }
            set
            {
                focusName3 = value;
                RaisePropertyChanged("FocusName3");
            }
        }

        public string FocusName4
        {
            get { return focusName4; }
            set
            {
                focusName4 = value;
                RaisePropertyChanged("FocusName4");
            }
        }
        /// <summary>
        /// 当前聚焦框选中状态
        /// </summary>
        public int FocusSelectIndex1
        {
            get { return focusSelectIndex1; }
            set
            {
                // Setting -1 again returns a bound selector to no selection, matching the starting
                // value of the field.
                focusSelectIndex1 = value;
                RaisePropertyChanged("FocusSelectIndex1");
            }
        }
        public int FocusSelectIndex2
        {
            get { return focusSelectIndex2; }
            set
            {
                focusSelectIndex2 = value;
                RaisePropertyChanged("FocusSelectIndex2");
            }
        }
        public int FocusSelectIndex3
        {
            get { return focusSelectIndex3; }
            set
            {
                focusSelectIndex3 = value;
                RaisePropertyChanged("FocusSelectIndex3");
            }
        }
        public int FocusSelectIndex4
        {
            get { return focusSelectIndex4; }
            set
            {
                focusSelectIndex4 = value;
                RaisePropertyChanged("FocusSelectIndex4");
            }
        }
        /// <summary>
        /// 当前图片在选中状态
        /// </summary>
        public int CurPicSelectIndex
        {
            get { return curPicSelectIndex; }
            set
            {
                // Assigning the index does not touch PicName or PicFullName; those must be set
                // separately when the selection changes.
                curPicSelectIndex = value;
                RaisePropertyChanged("CurPicSelectIndex");
            }
        }
        /// <summary>
        /// 当前视频在选中状态
        /// </summary>
        public int CurVideoSelectIndex
        {
            get { return curVideoSelectIndex; }
            set
            {
                curVideoSelectIndex = value;
                RaisePropertyChanged("CurVideoSelectIndex");
            }
        }
        /// <summary>
        /// 当前视频名称
        /// </summary>
        public string CurPlayVideoFullName
        {
            get { return curPlayVideoFullName; }
            set
            {
                curPlayVideoFullName = value;
                RaisePropertyChanged("CurPlayVideoFullName");
            }
        }
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        {
            get { return version; }
            set
            {
                version = value;
                RaisePropertyChanged("Version");
            }
        }
        /// <summary>
        /// 病人头像图标
        /// </summary>
        public BitmapImage BitmapImage
        {
            get { return bitmapImage; }
            set
            {
                // The image is stored by reference; only a new assignment raises BitmapImage, not
                // later changes to the same object.
                bitmapImage = value;
                RaisePropertyChanged("BitmapImage"); 
            }
        }
        /// <summary>
        /// With no subscribers the call does nothing; otherwise each handler receives this view
        /// model and a new args object carrying the name.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
