using IntraoralCamera.Model;
using System.Collections.ObjectModel;

namespace IntraoralCamera.View
{
    /// <summary>
    /// PrinterPatientView.xaml 的模型: the patient's fields, as in the patient manager, and what
    /// one print holds.
    /// </summary>
    public class PrinterPatientViewModel : PatientManagerViewModel
    {
        int printNo;
        ObservableCollection<Picture> picListBoxs;
        ObservableCollection<PrintHistory> printHistories;

        /// <summary>
        /// 打印编号
        /// </summary>
        public int PrintNo
        {
            get { return printNo; }
            set
            {
                printNo = value;
                RaisePropertyChanged("PrintNo");
            }
        }
        /// <summary>
        /// 打印的图片
        /// </summary>
        public ObservableCollection<Picture> PicListBoxs
        {
            get { return picListBoxs; }
            set
            {
                picListBoxs = value;
                RaisePropertyChanged("PicListBoxs");
            }
        }
        /// <summary>
        /// 打印历史
        /// </summary>
        public ObservableCollection<PrintHistory> PrintHistories
        {
            get { return printHistories; }
            set
            {
                printHistories = value;
                RaisePropertyChanged("PrintHistories");
            }
        }
    }
}
