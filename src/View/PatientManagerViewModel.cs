/*
 * Bindable state of the patient manager: the patient collection and a flat copy of the selected
 * patient's fields. Every setter stores its value and then raises PropertyChanged with the
 * property's name, with no equality check. PrinterPatientViewModel derives from it and raises its
 * own properties through the same protected method.
 */
using IntraoralCamera.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace IntraoralCamera.View
{
    /// <summary>
    /// PatientManagerView.xaml 的模型: the patient list and the fields of the selected patient.
    /// </summary>
    public class PatientManagerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays 0 until a patient is selected; PatientManagerView.PatientListInit uses it as the
        /// Id to reselect after a reload.
        /// </summary>
        int id;
        string name;
        int age;
        int sex;
        string phone;
        string adress;
        string creatLTime;
        string description;
        /// <summary>
        /// Starts empty rather than null, so a bound list shows no rows before the first load.
        /// </summary>
        ObservableCollection<Patient> patients = new ObservableCollection<Patient>();

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id
        {
            get { return id; }
            set
            {
                id = value;
                RaisePropertyChanged("Id");
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }
        public int Age
        {
            get { return age; }
            set
            {
                age = value;
                RaisePropertyChanged("Age");
            }
        }
        /// <summary>
        /// 0 male, 1 female
        /// </summary>
        public int Sex
        {
            // The value is stored as given; values other than 0 and 1 are not rejected.
            get { return sex; }
            set
            {
                sex = value;
                RaisePropertyChanged("Sex");
            }
        }
        public string Phone
        {
            get { return phone; }
            set
            {
                phone = value;
                RaisePropertyChanged("Phone");
            }
        }
        public string Adress
        {
            get { return adress; }
            set
            {
                adress = value;
                RaisePropertyChanged("Adress");
            }
        }
        public string CreatLTime
        {
            get { return creatLTime; }
            set
            {
                creatLTime = value;
                RaisePropertyChanged("CreatLTime");
            }
        }
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                RaisePropertyChanged("Description");
            }
        }
        /// <summary>
        /// 病人列表
        /// </summary>
        public ObservableCollection<Patient> Patients
        {
            get { return patients; }
            set
            {
                // A bound list switches to the new collection only through this notification. An
                // ObservableCollection reports adds and removes only within one instance.
                patients = value;
                RaisePropertyChanged("Patients");
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // The name must match the property exactly, or bindings to it do not refresh.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
