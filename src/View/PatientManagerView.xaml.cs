/*
 * Shows the patients returned by CommonFun.GetAllPatients and mirrors the selected one into a view
 * model shared with the print window. Selecting a row copies its fields into that view model.
 * Select passes the patient to the main window, and Print opens a modal print window that gets the
 * same view model. PatientListInit can be called again to reload the list while keeping the
 * selection by Id.
 */
using IntraoralCamera.Model;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IntraoralCamera.View
{
    /// <summary>
    /// 病人管理: lists every patient, makes one the main window's current patient, and opens the
    /// print window for it.
    /// </summary>
    public partial class PatientManagerView : Window
    {
        private MainWindow mainWin;
        private PatientManagerViewModel pmvModel;

        public PatientManagerView(MainWindow mainWindow)
        {
            InitializeComponent();
            mainWin = mainWindow;
            Owner = mainWindow;
            // DataContext must already be a PatientManagerViewModel here; otherwise pmvModel is
            // null and PatientListInit throws.
            pmvModel = DataContext as PatientManagerViewModel;
            PatientListInit();
        }

        /// <summary>
        /// Reloads the list from the database and selects the patient that was selected.
        /// </summary>
        public void PatientListInit()
        {
            // Id is read before the collection is replaced. On the first load it is 0, so a
            // patient with Id 0 is selected if one exists, and otherwise nothing is.
            int id = pmvModel.Id;
            pmvModel.Patients = new ObservableCollection<Patient>(CommonFun.GetAllPatients());
            // Setting SelectedItem raises SelectionChanged, which copies the patient's fields. A
            // null result clears the selection, and the handler then leaves the fields as they
            // were.
            patientList.SelectedItem = pmvModel.Patients.FirstOrDefault(p => p.Id == id);
        }

        private void PatientList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Patient patient = patientList.SelectedItem as Patient;
            if (patient == null)
            {
                return;
            }
            pmvModel.Id = patient.Id;
            pmvModel.Name = patient.Name;
            pmvModel.Age = patient.Age;
            pmvModel.Sex = patient.Sex;
            pmvModel.Phone = patient.Phone;
            pmvModel.Adress = patient.Adress;
            pmvModel.CreatLTime = patient.CreatLTime;
            pmvModel.Description = patient.Description;
        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            Patient patient = patientList.SelectedItem as Patient;
            if (patient != null)
            {
                mainWin.SetCurPatient(patient);
                mainWin.LabSexDataInfo();
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (patientList.SelectedItem == null)
            {
                return;
            }
            PrinterPatientView printerPatientView = new PrinterPatientView(mainWin, this, pmvModel);
            printerPatientView.Owner = this;
            printerPatientView.ShowDialog();
        }
    }
}
