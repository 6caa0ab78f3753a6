/*
 * Tests the patient and print-history store behind CommonFun. The TestData base constructor runs
 * first and points the store at a fresh folder, and this constructor then seeds it, so no test
 * sees another's rows.
 */
using IntraoralCamera.Model;
using IntraoralCamera.View;
using Xunit;

namespace IntraoralCamera.Tests
{
    public class DataLayerTests : TestData
    {
        public DataLayerTests()
        {
            // This runs after the base constructor has set DataRootPath, so the database is
            // created inside the new folder.
            CommonFun.SystemDBInit();
        }

        [Fact]
        public void StartSeedsPatient1000Once()
        {
            // A second initialisation must be idempotent: there is still one patient, 1000, and
            // the next free id stays 1001.
            CommonFun.SystemDBInit();
            Assert.NotNull(CommonFun.GetPatientByID(1000));
            Assert.Single(CommonFun.GetAllPatients());
            Assert.Equal(1001, CommonFun.GetMaxID());
        }

        [Fact]
        public void NewPatientIsStoredWholeAndItsIdTaken()
        {
            // The id is taken from GetMaxID, which gives 1001 here. The name holds a space and
            // non-ASCII characters to check that they round-trip.
            Patient patient = new Patient { Id = CommonFun.GetMaxID(), Name = "张 三", Sex = 1, Age = 42, Phone = "138-0000", Adress = "Main St 1" };
            Assert.True(CommonFun.AddPatient(patient));
            Patient stored = CommonFun.GetPatientByID(1001);
            // Whatever creation times the object holds after AddPatient must come back unchanged
            // from storage.
            Assert.Equal(new object[] { "张 三", 1, 42, "138-0000", "Main St 1", patient.CreatLTime, patient.CreatSTime },
                new object[] { stored.Name, stored.Sex, stored.Age, stored.Phone, stored.Adress, stored.CreatLTime, stored.CreatSTime });
            // The short creation time must be a prefix of the long one.
            Assert.StartsWith(stored.CreatSTime, stored.CreatLTime);
            Assert.Equal(1002, CommonFun.GetMaxID());
            // Adding an id that already exists is refused with false and does not throw.
            Assert.False(CommonFun.AddPatient(new Patient { Id = 1001, Name = "again" }));
            // An unknown id yields null and does not throw.
            Assert.Null(CommonFun.GetPatientByID(4711));
        }

        [Fact]
        public void DiagnosisAndManagerEditsAreSaved()
        {
            // UpdatePatient writes only the Description, and it answers false when the id is
            // missing.
            Assert.True(CommonFun.UpdatePatient(1000, "caries 36"));
            Assert.Equal("caries 36", CommonFun.GetPatientByID(1000).Description);
            Assert.False(CommonFun.UpdatePatient(4711, "nobody"));

            // UpdatePatientMVM copies the view model's fields onto the stored row, including the
            // creation-time text.
            PatientManagerViewModel pmv = new PatientManagerViewModel { Id = 1000, Name = "Li", Age = 7, Sex = 1, Phone = "1-2", Adress = "Road", CreatLTime = "2026-01-02 03:04:05", Description = "ok" };
            Assert.True(CommonFun.UpdatePatientMVM(pmv));
            Patient stored = CommonFun.GetPatientByID(1000);
            Assert.Equal(new object[] { "Li", 7, 1, "1-2", "Road", "2026-01-02 03:04:05", "ok" },
                new object[] { stored.Name, stored.Age, stored.Sex, stored.Phone, stored.Adress, stored.CreatLTime, stored.Description });
        }

        [Fact]
        public void PrintHistoryIsNumberedListedAndDeletedPerPatient()
        {
            // GetMaxNO numbers entries per patient and gives 1 when the patient has none.
            Assert.Equal(1, CommonFun.GetMaxNO(1000));
            // Picpathes is a comma list with a trailing comma and is stored as given.
            Assert.True(CommonFun.AddPrintHistory(new PrintHistory { PatientId = 1000, No = 1, Description = "first", Picpathes = "a.jpg,b.jpg," }));
            Assert.Equal(2, CommonFun.GetMaxNO(1000));
            CommonFun.AddPrintHistory(new PrintHistory { PatientId = 1000, No = 2, Description = "second", Picpathes = "" });
            // An entry for another patient checks that listing and deleting stay per patient.
            CommonFun.AddPrintHistory(new PrintHistory { PatientId = 1001, No = 1, Description = "other", Picpathes = "" });

            var histories = CommonFun.GetPrintHistoryByPid(1000);
            // The list comes back ordered by No.
            Assert.Equal(new[] { 1, 2 }, histories.ConvertAll(h => h.No));
            Assert.Equal("a.jpg,b.jpg,", histories[0].Picpathes);

            Assert.True(CommonFun.DelPrintHistory(histories[0]));
            Assert.Equal("second", Assert.Single(CommonFun.GetPrintHistoryByPid(1000)).Description);
            Assert.Single(CommonFun.GetPrintHistoryByPid(1001));
            // After deleting No 1, the only entry left is No 2, so the next number is 2+1 = 3. The
            // number is the highest remaining plus one, not the count plus one, which would give
            // 2.
            Assert.Equal(3, CommonFun.GetMaxNO(1000));
        }
    }
}
