/*
 * Modal window showing a caller's message and returning the user's yes-or-no choice.
 */
using System.Windows;

namespace IntraoralCamera.View
{
    /// <summary>
    /// 删除确认对话框: OK gives DialogResult true, Cancel false.
    /// </summary>
    public partial class DelConfirmView : Window
    {
        public DelConfirmView(string message)
        {
            InitializeComponent();
            txtMessage.Text = message;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and becomes its return
            // value.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
