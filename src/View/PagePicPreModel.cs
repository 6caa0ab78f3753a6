/*
 * Holds one bindable tooltip string and raises PropertyChanged on every assignment, so WPF
 * bindings to MsgTooltips refresh.
 */
using System.ComponentModel;

namespace IntraoralCamera.View
{
    /// <summary>
    /// PagePicPre.xaml 的模型: the tooltip text of the picture.
    /// </summary>
    public class PagePicPreModel : INotifyPropertyChanged
    {
        string msgTooltips;

        public event PropertyChangedEventHandler PropertyChanged;

        public string MsgTooltips
        {
            get { return msgTooltips; }
            set
            {
                // Notifies even when the value is unchanged, because there is no equality check.
                msgTooltips = value;
                RaisePropertyChanged("MsgTooltips");
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // The event is null until a binding subscribes, and this check keeps the call from
            // throwing NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
