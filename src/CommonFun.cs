using Evlarix.Common;
using IntraoralCamera.Model;
using IntraoralCamera.View;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;

namespace IntraoralCamera
{
    /// <summary>
    /// 公共方法: the patient database, the patient folders, picture merging, the global hotkeys and
    /// the message box closer.
    /// </summary>
    public static class CommonFun
    {
        /// <summary>
        /// Root of the data folder, ending in a separator; App sets it from the config.
        /// </summary>
        public static string DataRootPath { get; set; }

        private static readonly char sep = Path.DirectorySeparatorChar;
        private static readonly object nameLock = new object();
        private static DateTime lastNameTime = DateTime.MinValue;

        #region 数据库

        private static SQLiteConnection OpenDB()
        {
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + DataRootPath + "IntraoralCamera.db");
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Runs one statement; the values are bound in order to @p0, @p1, ...
        /// </summary>
        private static int Execute(string sql, params object[] values)
        {
            using (SQLiteConnection conn = OpenDB())
            using (SQLiteCommand cmd = Command(conn, sql, values))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        private static List<T> Query<T>(Func<IDataRecord, T> read, string sql, params object[] values)
        {
            List<T> list = new List<T>();
            using (SQLiteConnection conn = OpenDB())
            using (SQLiteCommand cmd = Command(conn, sql, values))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(read(reader));
                }
            }
            return list;
        }

        private static SQLiteCommand Command(SQLiteConnection conn, string sql, object[] values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        private static string Text(IDataRecord r, int i)
        {
            return r.IsDBNull(i) ? "" : r.GetValue(i).ToString();
        }

        private static Patient ReadPatient(IDataRecord r)
        {
            return new Patient
            {
                Id = Convert.ToInt32(r.GetValue(0)),
                Name = Text(r, 1),
                Sex = Convert.ToInt32(r.GetValue(2)),
                Age = Convert.ToInt32(r.GetValue(3)),
                Description = Text(r, 4),
                Phone = Text(r, 5),
                Adress = Text(r, 6),
                CreatLTime = Text(r, 7),
                CreatSTime = Text(r, 8)
            };
        }

        private const string PatientColumns = "Id, Name, Sex, Age, Description, Phone, Adress, CreatLTime, CreatSTime";

        /// <summary>
        /// Creates the database file and its tables when missing, and the patient 1000 that the
        /// main window starts with.
        /// </summary>
        public static void SystemDBInit()
        {
            Directory.CreateDirectory(DataRootPath);
            Execute("CREATE TABLE IF NOT EXISTS Patient (Id INTEGER PRIMARY KEY, Name TEXT, Sex INTEGER NOT NULL DEFAULT 0, Age INTEGER NOT NULL DEFAULT 0, Description TEXT, Phone TEXT, Adress TEXT, CreatLTime TEXT, CreatSTime TEXT)");
            Execute("CREATE TABLE IF NOT EXISTS PrintHistory (Id INTEGER PRIMARY KEY AUTOINCREMENT, PatientId INTEGER NOT NULL, No INTEGER NOT NULL, Description TEXT, Picpathes TEXT)");
            if (GetPatientByID(1000) == null)
            {
                AddPatient(new Patient { Id = 1000, Name = "Default", Description = "", Phone = "", Adress = "" });
            }
        }

        public static Patient GetPatientByID(int id)
        {
            return Query(ReadPatient, "SELECT " + PatientColumns + " FROM Patient WHERE Id = @p0", id).FirstOrDefault();
        }

        public static List<Patient> GetAllPatients()
        {
            return Query(ReadPatient, "SELECT " + PatientColumns + " FROM Patient ORDER BY Id");
        }

        /// <summary>
        /// Stores the patient with its creation time; false when it can't, e.g. the id is taken.
        /// </summary>
        public static bool AddPatient(Patient patient)
        {
            DateTime now = DateTime.Now;
            patient.CreatLTime = now.ToString("yyyy-MM-dd HH:mm:ss");
            patient.CreatSTime = now.ToString("yyyy-MM-dd");
            try
            {
                return Execute("INSERT INTO Patient (" + PatientColumns + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    patient.Id, patient.Name, patient.Sex, patient.Age, patient.Description, patient.Phone, patient.Adress,
                    patient.CreatLTime, patient.CreatSTime) == 1;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 下一个可用的病人ID
        /// </summary>
        public static int GetMaxID()
        {
            return Query(r => Convert.ToInt32(r.GetValue(0)), "SELECT IFNULL(MAX(Id), 999) + 1 FROM Patient").First();
        }

        /// <summary>
        /// Saves the diagnosis text of one patient.
        /// </summary>
        public static bool UpdatePatient(int id, string description)
        {
            return Execute("UPDATE Patient SET Description = @p0 WHERE Id = @p1", description, id) == 1;
        }

        public static bool UpdatePatientMVM(PatientManagerViewModel pmv)
        {
            return Execute("UPDATE Patient SET Name = @p0, Sex = @p1, Age = @p2, Description = @p3, Phone = @p4, Adress = @p5, CreatLTime = @p6 WHERE Id = @p7",
                pmv.Name, pmv.Sex, pmv.Age, pmv.Description, pmv.Phone, pmv.Adress, pmv.CreatLTime, pmv.Id) == 1;
        }

        public static List<PrintHistory> GetPrintHistoryByPid(int pid)
        {
            return Query(r => new PrintHistory
            {
                Id = Convert.ToInt32(r.GetValue(0)),
                PatientId = Convert.ToInt32(r.GetValue(1)),
                No = Convert.ToInt32(r.GetValue(2)),
                Description = Text(r, 3),
                Picpathes = Text(r, 4)
            }, "SELECT Id, PatientId, No, Description, Picpathes FROM PrintHistory WHERE PatientId = @p0 ORDER BY No", pid);
        }

        public static bool AddPrintHistory(PrintHistory ph)
        {
            return Execute("INSERT INTO PrintHistory (PatientId, No, Description, Picpathes) VALUES (@p0, @p1, @p2, @p3)",
                ph.PatientId, ph.No, ph.Description, ph.Picpathes) == 1;
        }

        public static bool DelPrintHistory(PrintHistory ph)
        {
            return Execute("DELETE FROM PrintHistory WHERE Id = @p0", ph.Id) == 1;
        }

        /// <summary>
        /// 下一个打印编号 of the patient.
        /// </summary>
        public static int GetMaxNO(int pid)
        {
            return Query(r => Convert.ToInt32(r.GetValue(0)), "SELECT IFNULL(MAX(No), 0) + 1 FROM PrintHistory WHERE PatientId = @p0", pid).First();
        }

        #endregion

        #region 文件目录

        /// <summary>
        /// Each patient has one folder, "id_name", under DataRootPath; every path ends in a
        /// separator so that callers can append file names.
        /// </summary>
        private static string GetCurUserPath(int id, string name)
        {
            return DataRootPath + id + "_" + name + sep;
        }

        public static string GetCurUserPicPath(int id, string name)
        {
            return GetCurUserPath(id, name) + "Picture" + sep;
        }

        public static string GetCurUserVideoPath(int id, string name)
        {
            return GetCurUserPath(id, name) + "Video" + sep;
        }

        /// <summary>
        /// The thumbnails live in a folder inside the video folder.
        /// </summary>
        public static string GetCurUserVideoThumbPath(string videoPath)
        {
            return videoPath + "Thumb" + sep;
        }

        public static string GetCurUserDocPath(int id, string name)
        {
            return GetCurUserPath(id, name) + "Doc" + sep;
        }

        public static string GetCurUserPrintHistoryPath(int id, string name)
        {
            return GetCurUserPath(id, name) + "PrintHistory" + sep;
        }

        public static string GetTempRootPath()
        {
            return DataRootPath + "Temp" + sep;
        }

        /// <summary>
        /// Counts the files whose name ends in ext, in any case, as the list builders do; a
        /// missing folder has none.
        /// </summary>
        public static int GetFileCount(string path, string ext)
        {
            if (!Directory.Exists(path))
            {
                return 0;
            }
            return Directory.GetFiles(path).Count(f => f.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A file name from the current time to the millisecond; a name asked for within the same
        /// millisecond as the last one moves on by a millisecond, so no two names are equal.
        /// </summary>
        public static string CreatFileName(string ext)
        {
            lock (nameLock)
            {
                DateTime now = DateTime.Now;
                now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
                if (now <= lastNameTime)
                {
                    now = lastNameTime.AddMilliseconds(1);
                }
                lastNameTime = now;
                return now.ToString("yyyyMMddHHmmssfff") + ext;
            }
        }

        public static string GetFileNameFromPath(string path)
        {
            return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        public static bool IsAdministrator()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Draws four pictures into one JPEG of width x height, p1 top left, p2 top right, p3
        /// bottom left, p4 bottom right; a path that names no file leaves its quarter blank.
        /// </summary>
        public static void MergeImages(string p1, string p2, string p3, string p4, string outPath, int width, int height)
        {
            string[] paths = { p1, p2, p3, p4 };
            using (Bitmap merged = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(merged))
                {
                    g.Clear(Color.White);
                    for (int i = 0; i < paths.Length; i++)
                    {
                        if (!File.Exists(paths[i]))
                        {
                            continue;
                        }
                        // Read through a stream, so the file is not held open after the merge.
                        using (FileStream fs = File.OpenRead(paths[i]))
                        using (Image img = Image.FromStream(fs))
                        {
                            g.DrawImage(img, (i % 2) * width / 2, (i / 2) * height / 2, width / 2, height / 2);
                        }
                    }
                }
                merged.Save(outPath, ImageFormat.Jpeg);
            }
        }

        #endregion

        #region 全局热键和消息框

        /// <summary>
        /// The virtual keys that MainWindow.WndProc handles: Enter, F6 to F12 and Escape.
        /// </summary>
        private static readonly int[] allHotKeys = { 0x0D, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7A, 0x7B, 0x1B };
        /// <summary>
        /// F6 to F12, the keys the handpiece sends.
        /// </summary>
        private static readonly int[] handpieceHotKeys = { 0x75, 0x76, 0x77, 0x78, 0x79, 0x7A, 0x7B };

        /// <summary>
        /// Each key is registered with its own virtual-key code as the hotkey id.
        /// </summary>
        public static void RegAllHotKey(IntPtr hwnd)
        {
            foreach (int vk in allHotKeys)
            {
                NativeMethods.RegisterHotKey(hwnd, vk, 0, vk);
            }
        }

        /// <summary>
        /// While the window is minimised only the handpiece keys stay registered, so Enter and
        /// Escape reach other programs.
        /// </summary>
        public static void RegPartionHotKey2(IntPtr hwnd)
        {
            foreach (int vk in handpieceHotKeys)
            {
                NativeMethods.RegisterHotKey(hwnd, vk, 0, vk);
            }
        }

        public static void UnRegAllHotKey(IntPtr hwnd)
        {
            foreach (int vk in allHotKeys)
            {
                NativeMethods.UnregisterHotKey(hwnd, vk);
            }
        }

        /// <summary>
        /// Called just before MessageBox.Show on the same thread: once the time has passed, the
        /// windows of that class that this thread still shows are closed.
        /// </summary>
        public static void StartKiller(int milliseconds, string className)
        {
            uint threadId = NativeMethods.GetCurrentThreadId();
            Thread killer = new Thread(() =>
            {
                Thread.Sleep(milliseconds);
                NativeMethods.EnumThreadWindows(threadId, (hWnd, lParam) =>
                {
                    if (NativeMethods.GetClassName(hWnd) == className)
                    {
                        NativeMethods.PostMessage(hWnd, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    }
                    return true;
                }, IntPtr.Zero);
            });
            killer.IsBackground = true;
            killer.Start();
        }

        /// <summary>
        /// Closes the message box that the main window's thread is about to show.
        /// </summary>
        public static void StartKiller(int milliseconds, MainWindow mainWindow)
        {
            StartKiller(milliseconds, "#32770");
        }

        #endregion
    }
}
