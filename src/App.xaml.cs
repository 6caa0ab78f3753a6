/*
 * Starts the application: it claims a named mutex so a second copy can detect the first, loads the
 * interface language from the exe config, and if another copy already holds the mutex shows a
 * localized message and ends the process. Otherwise it reads the data root from the config and
 * creates a hidden system temp directory. UpdateCulture moves the chosen string dictionary to the
 * end of the merged resources and sets the thread cultures. The language is written back to the
 * config on exit or through saveLang.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace IntraoralCamera
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 多实例判断
        /// </summary>
        Mutex mutex;

        /// <summary>
        /// Culture name such as zh-CN or en-US; it selects the StringResource dictionary and the
        /// thread cultures, and it is the value SetCulture and saveLang write back.
        /// </summary>
        public static string DefaultLanguage { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            Evlarix.Common.Log.Information("app start!");
            bool createdNew;

            // Passing true asks for ownership, which is granted only when the mutex is newly
            // created; the field keeps the Mutex referenced for the process lifetime so it is not
            // collected and released early.
            try
            {
                //创建互斥体 若未存在createdNew=true 若已存在createdNew=false
                mutex = new Mutex(true, "IntraoralCamera", out createdNew);
            }
            catch (Exception)
            {
                throw;
            }
            base.OnStartup(e);
            // The message below is looked up with TryFindResource, so the chosen language
            // dictionary must already be promoted when it runs.
            GetCulture();//首先获取语言，再判断多实例

            if (!createdNew)
            {
                try
                {
                    // TryFindResource returns null when the key is absent, and ToString then
                    // throws, which the rethrow passes up out of OnStartup.
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgMultiInstances").ToString()));
                }
                catch (Exception)
                {
                    throw;
                }
                // 退出当前程序
                System.Environment.Exit(0);
            }

            CommonFun.DataRootPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["DataRootPath"].Value;
            if (CommonFun.DataRootPath == "")
            {
                // The DataRootPath key must exist, or reading Value throws; an empty value falls
                // back to a data folder under the base directory, e.g. a base directory of D:\Cam\
                // gives D:\Cam\data\.
                CommonFun.DataRootPath = AppDomain.CurrentDomain.BaseDirectory + "data\\";
            }

            string tempRootPath = CommonFun.GetTempRootPath();
            try
            {
                System.IO.Directory.CreateDirectory(tempRootPath);
                System.IO.FileAttributes attributes = System.IO.File.GetAttributes(tempRootPath);
                // OR-ing keeps the existing attributes and adds Hidden and System; any failure in
                // this block is only logged and startup continues.
                System.IO.File.SetAttributes(tempRootPath, attributes | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System);
            }
            catch (Exception ex)
            {
                Evlarix.Common.Log.Error(ex.Message);
            }
            Evlarix.Common.Log.Information("文件目录初始化完成.");
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            SetCulture();
            MessageBoxManager.Unregister();
        }

        /// <summary>
        /// 界面语言修改后，保存
        /// </summary>
        public static void saveLang()
        {
            // Same write as SetCulture, callable without an App instance; a missing
            // DefaultLanguage key or a failed save is swallowed, and Unregister still runs
            // afterward.
            try
            {
                Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                cfa.AppSettings.Settings["DefaultLanguage"].Value = DefaultLanguage;
                cfa.Save();
            }
            catch (Exception)
            {
            }
            MessageBoxManager.Unregister();
        }
        private void GetCulture()
        {
            DefaultLanguage = string.Empty;
            try
            {
                // When a key is absent, or DeviceType is no number, the catch skips the rest, and
                // DeviceMode stays 0 (USB).
                DefaultLanguage = ConfigurationManager.AppSettings["DefaultLanguage"].ToString();
                IntraoralCamera.MainWindow.DeviceMode = int.Parse(ConfigurationManager.AppSettings["DeviceType"]);
            }
            catch (Exception)
            {
            }
            DefaultLanguage = string.IsNullOrEmpty(DefaultLanguage) ? "zh-CN" : DefaultLanguage;// en-US
            UpdateCulture();
        }
        public void SetCulture()
        {
            try
            {
                Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                cfa.AppSettings.Settings["DefaultLanguage"].Value = DefaultLanguage;
                cfa.Save();
            }
            catch (Exception)
            { /* ignore */ }
        }

        public static void UpdateCulture()
        {
            try
            {
                List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();
                foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
                {
                    dictionaryList.Add(dictionary);
                }

                // Example: en-US gives Resources/StringResource.en-US.xaml; the match is an exact,
                // case-sensitive comparison with each dictionary's Source string, so every merged
                // dictionary needs a Source.
                string requestedCulture = $@"Resources/StringResource.{DefaultLanguage}.xaml";
                var resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
                if (resourceDictionary == null)//若已选语言资源文件不存在，则选择默认zh-CN
                {
                    requestedCulture = @"Resources/StringResource.zh-CN.xaml";
                    resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
                }

                if (resourceDictionary != null)
                {
                    // Removing and re-adding moves the dictionary to the end, and WPF searches
                    // merged dictionaries from last to first, so its strings override those of the
                    // others.
                    Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                    Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }

                // These still use DefaultLanguage even when the zh-CN dictionary was substituted
                // above; an unknown culture name throws and is rethrown to the caller.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(DefaultLanguage);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(DefaultLanguage);

                MessageBoxManager.Unregister();
                MessageBoxManager.OK = Application.Current.TryFindResource("BtnOK").ToString();
                MessageBoxManager.Register();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
