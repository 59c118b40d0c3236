/*
 * Startup and shutdown code for the WPF application. The constructor registers the localization
 * resources, moves settings from the old config directory, restores the interface language,
 * configures log4net and installs the plugin licensing check; if that check fails, it exits with
 * -1. OnStartup then handles command-line arguments: it may attach to the parent console, print an
 * immediate command's result, or run silent mode and exit. Otherwise it shows a splash screen,
 * installs exception handlers and requires a license. It then either runs the remote client when a
 * host is set or opens the main window. The remaining handlers serve controls, and the exit event
 * removes temporary files.
 */
using log4net;
using log4net.Config;
using log4net.Core;
using Microsoft.Win32;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Localization.Localization.Storage;
using Calsafen.RaySuite.Common.PresentationFramework.Services;
using Calsafen.LorraVo.License;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.Languages;
using LorraVo.Core.Services.Licensing;
using LorraVo.Core.Services.Remote;
using LorraVo.License.Model;
using LorraVo.Locale;
using LorraVo.Plugins;
using LorraVo.Plugins.Model;
using LorraVo.Plugins.Services;
using LorraVo.Presentation;
using LorraVo.Services.CommandLine;
using static LorraVo.Services.Dialogs.DialogHelper;
using LorraVo.Utils;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ZetaLongPaths;
using System.Windows.Threading;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using System.Windows.Controls;
using Calsafen.RaySuite.Common.PresentationFramework.Services.UI;
using System.Windows.Shapes;

namespace LorraVo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Hout wird benötigt um in einem C# WPF Projekt die Konsole wieder anzuhängen.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// One logger for the whole class. Its output only follows the log4net configuration once
        /// the constructor has called XmlConfigurator.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Migrates settings from old config location to new.
        /// </summary>
        public void MigrateConfiguration()
        {
            // LorraVo XML
            if (ZlpIOHelper.DirectoryExists(DirectoryHelper.OldConfigDirectory) == true)
            {
                // The same rule is applied to each of the two XML files: if a copy already exists
                // at the new location, it wins and the old one is deleted; otherwise the old file
                // is moved there.
                string oldXml = ZlpPathHelper.Combine(DirectoryHelper.OldConfigDirectory, "LorraVo.xml");
                if (ZlpIOHelper.FileExists(oldXml) == true)
                {
                    if (ZlpIOHelper.FileExists(DirectoryHelper.XmlConfigLocation) == true)
                    {
                        // delete old xml
                        ZlpIOHelper.DeleteFile(oldXml);
                    }
                    else
                    {
                        // move File
                        ZlpIOHelper.MoveFile(oldXml, DirectoryHelper.XmlConfigLocation);
                    }
                }

                string oldXmlRecent = ZlpPathHelper.Combine(DirectoryHelper.OldConfigDirectory, "LorraVo-Recent.xml");
                if (ZlpIOHelper.FileExists(oldXmlRecent) == true)
                {
                    if (ZlpIOHelper.FileExists(DirectoryHelper.XmlRecentLocation) == true)
                    {
                        // delete old xml
                        ZlpIOHelper.DeleteFile(oldXmlRecent);
                    }
                    else
                    {
                        // move File
                        ZlpIOHelper.MoveFile(oldXmlRecent, DirectoryHelper.XmlRecentLocation);
                    }
                }

                //MoveFile shared files which doesn't exist yet
                foreach (ZlpFileInfo file in ZlpIOHelper.GetFiles(DirectoryHelper.OldConfigDirectory, searchPattern: "shared_*"))
                {
                    // Files matching shared_* are only moved when no file of that name is at the
                    // destination yet. Files that are not moved stay behind and are discarded by
                    // the recursive delete below.
                    string destination = ZlpPathHelper.Combine(DirectoryHelper.ConfigDirectory, file.Name);
                    if (ZlpIOHelper.FileExists(destination) == false)
                    {
                        ZlpIOHelper.MoveFile(file.FullName, destination);
                    }
                }

                //MoveFile shared folders which does not exist only
                foreach (ZlpDirectoryInfo directory in ZlpIOHelper.GetDirectories(DirectoryHelper.OldConfigDirectory, searchPattern: "shared_*"))
                {
                    string destination = ZlpPathHelper.Combine(DirectoryHelper.ConfigDirectory, directory.Name);
                    if (ZlpIOHelper.DirectoryExists(destination) == false)
                    {
                        ZlpIOHelper.MoveDirectory(directory.FullName, destination);
                    }
                }

                //Old config directory should be empty and can be deleted
                try
                {
                    // Passing true deletes recursively, so anything still left in the old
                    // directory is removed along with it. Because the outer check tests whether
                    // this directory exists, migration runs again at the next start if the delete
                    // fails.
                    ZlpIOHelper.DeleteDirectory(DirectoryHelper.OldConfigDirectory, true);
                }
                catch
                {
                    //We don't care since we can not fix it and the delete process will be retried until it succeeds
                }


            }
        }

        /// <summary>
        /// The order matters. The resource manager is registered before anything asks for a
        /// localized string, including the fatal error text below. Logging is configured before
        /// LogSystemInformation writes to it.
        /// </summary>
        public App()
        {
            AppLogoProvider.Initialize("AppLogo");

            //Localization
            ResourceManagerService.RegisterManager("LorraVo", Lang.ResourceManager);
            MigrateConfiguration();
            LocalizationHelper.RestorePreviousUserInterfaceLanguage(new LorraVoLocalizationStorage());

            //Log4Net Startup
            string log4netConfig = ZlpPathHelper.Combine(ZlpPathHelper.GetDirectoryPathNameFromFilePath(Assembly.GetEntryAssembly().Location), @"log4net.xml");
            // A log4net.xml next to the entry executable takes precedence over the embedded
            // default configuration.
            if (ZlpIOHelper.FileExists(log4netConfig) == true)
            {
                XmlConfigurator.Configure(new FileInfo(log4netConfig));
            }
            else
            {
                // The fallback configuration is read from an embedded resource stream in this
                // assembly.
                XmlConfigurator.Configure(Assembly.GetExecutingAssembly().GetManifestResourceStream("LorraVo.Resources.log4net_default.xml"));
            }
            LogSystemInformation();

            try
            {
                // This hands the plugin service the predicate it uses to ask whether a plugin is
                // licensed. A failure here ends the process with exit code -1 before OnStartup
                // runs.
                PluginService.Instance.IsPluginLicensed = new Func<IPlugin, bool>(LicenseHelper.IsPluginLicensed);
            }
            catch (Exception ex)
            {
                string MessageText = LocalizationHelper.GetLocalizedString("LorraVo", "Error_IsLicensedProvider");
                Log.Fatal(MessageText, ex);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Writes one info line per fact about the process and machine, in a fixed order.
        /// </summary>
        private static void LogSystemInformation()
        {
            // Log information about the system and process for support purposes
            if (Assembly.GetEntryAssembly() != null)
                Log.Info(string.Format("app version [{0}]", Assembly.GetEntryAssembly().GetName().Version));
            else
            {
                try
                {
                    // This runs when there is no entry assembly, so the version is read by loading
                    // LorraVo.exe. Any failure is ignored, and the version line is then simply
                    // missing.
                    Log.Info(string.Format("app version [{0}]", Assembly.LoadFile("LorraVo.exe").GetName().Version));
                }
                catch
                {
                    //Do not care
                }
            }
            Log.Info(string.Format(" command line ->{0}<-", Environment.CommandLine));
            Log.Info(string.Format(" current directory [{0}]", Environment.CurrentDirectory));
            Log.Info(string.Format(" machine name [{0}]", Environment.MachineName));
            Log.Info(string.Format(" os version [{0}]", Environment.OSVersion));
            Log.Info(string.Format(" processor count [{0}]", Environment.ProcessorCount));
            Log.Info(string.Format(" system directory [{0}]", Environment.SystemDirectory));
            Log.Info(string.Format(" user domain name [{0}]", Environment.UserDomainName));
            Log.Info(string.Format(" user name [{0}]", Environment.UserName));
            Log.Info(string.Format(" CLR version [{0}]", Environment.Version));
            // The working set is converted from bytes to kB with integer division; for example,
            // 52,428,800 bytes becomes 51200. The "D" format with invariant culture prints it
            // without group separators.
            Log.Info(string.Format(" working directory [{0}] kB", Convert.ToInt64(Environment.WorkingSet / 1024).ToString("D", System.Globalization.CultureInfo.InvariantCulture)));
            Log.Info(string.Format(" APPDATA ->{0}<-", Environment.GetEnvironmentVariable("APPDATA")));
            Log.Info(string.Format(" InstalledUICulture [{0}]", System.Globalization.CultureInfo.InstalledUICulture.DisplayName));
            Log.Info(string.Format(" InstalledUINumberDecimal [{0}]", System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator));
            Log.Info(string.Format(" InstalledUINumberGroup [{0}]", System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.NumberGroupSeparator));
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
            Log.Info(string.Format(" Operating systen environment is {0}", (IntPtr.Size == 8) ? "x64" : "x86"));
        }

        /// <summary>
        /// Blanks the current console line by writing WindowWidth spaces, then puts the cursor back
        /// at column 0 of the saved row. This is needed because the writes can wrap the cursor onto
        /// the next row.
        /// </summary>
        private static void DeleteStatusBar()
        {
            try
            {
                int topVerschieben = Console.CursorTop;
                Console.SetCursorPosition(0, Console.CursorTop);
                for (int i = 0; i < Console.WindowWidth; i++)
                {
                    Console.Write(" ");
                }
                Console.SetCursorPosition(0, topVerschieben);
            }
            catch
            {
                // CursorTop and WindowWidth throw when there is no usable console window, for
                // example when output is redirected. That case is only logged.
                Log.Warn("An exception was thrown while accessing the environment (CursorTop / WindowWidth). The console is currently not available");
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Log.Info("Application startup");

            // When the floating app setting is non-empty, the license service gets a
            // floating-license configuration. This happens before any license is requested further
            // down.
            string floatingConfiguration = ConfigurationManager.AppSettings["floating"];
            if (!string.IsNullOrEmpty(floatingConfiguration))
            {
               LorraVo.License.LicenseService.Instance.SetLicenseConfiguration(new Calsafen.LorraVo.License.FloatingLicenseConfiguration(floatingConfiguration, Calsafen.LorraVo.License.FloatingLicenseConfiguration.ObserverType.Wpf));
            }

            // Console handling runs only when arguments were given; a plain start goes straight to
            // the splash screen.
            if (e.Args.Length > 0)
            {
                ICommandLineService commandLine = CommandLineService.Instance;
                commandLine.Parse(e.Args);
                // Process id -1 asks Windows to attach to the parent process's console. The call
                // returns false when there is no such console, for example when the program is
                // started from Explorer, and the console block is then skipped.
                if (AttachConsole(-1))
                {
                    try
                    {
                    Log.Info("Application shutdown");
                    Log.InfoFormat("Attached console => encoding: {0}/{1}", Console.OutputEncoding.EncodingName, Console.OutputEncoding.CodePage);
                    // GetIn Command Line Mode => write Outputstream "KeysSendet" so CommandPrompt aware of application exit.

                    Console.WriteLine(LocalizationHelper.CurrentCulture.Name);
                    // The output encoding is switched to code page 850 unless the console already
                    // uses 850 or 852, or the current culture is az-Cyrl-AZ.
                    // CodePagesEncodingProvider has to be registered first so that
                    // Encoding.GetEncoding can return code page 850.
                    if (Console.OutputEncoding.CodePage != 850 && Console.OutputEncoding.CodePage != 852 && !string.Equals(LocalizationHelper.CurrentCulture.Name, "az-Cyrl-AZ"))
                    {
                        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                        Console.OutputEncoding = Encoding.GetEncoding(850);
                        Log.Info("Set console encoding to 850");
                    }
                    Console.SetOut(TextWriter.Null);
                    // A fresh writer is built over standard output with the encoding chosen above.
                    // AutoFlush makes each line appear at once.
                    Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), Console.OutputEncoding) { AutoFlush = true });
                    DeleteStatusBar();
                    // Wird für die Immidiate-Commands genutzt
                    if (commandLine.Result != null)
                    {
                        // An immediate command's result is printed, Enter is sent through Windows
                        // Forms, and the application shuts down before any window or splash screen
                        // is created.
                        Console.WriteLine(commandLine.Result.Content);
                        System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                        //Just close application since immediate command has finished
                        App.Current.Shutdown();
                        return;
                    }
                    else
                    {
                      // Without an immediate result, the Enter keystroke is deferred to
                      // application exit. Output is redirected to TextWriter.Null first, so the
                      // WriteLine there prints nothing.
                      App.Current.Exit += (sender, args) =>
                      {
                        Console.SetOut(TextWriter.Null);
                        Console.WriteLine();
                        System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                      };
                    }
                  }
                  catch
                  {
                    Log.Warn("An exception was thrown while accessing the environment (CursorTop / WindowWidth). The console is currently not available");
                  }
                }
            
                // Silent mode is checked whether or not a console could be attached. The process
                // ends with the executor's return value as its exit code.
                if(commandLine.SilentMode)
                {
                    Environment.Exit(new SilentModeExecutor().Execute());
                }
            }
              
            Log.Info("Application startup");

            //Splashscreen anzeigen falls die Anwendung nicht im Command-Line Modus gestartet wurde.
            SplashScreenHelper.ShowSplashScreen();

            // UnhandledException-Handler anmelden
            System.Windows.Application.Current.DispatcherUnhandledException += (sender, args) =>
            {
                Exception ex = args.Exception;
                // Only exceptions whose stack trace contains PublishGraphWithNameNoRedirect are
                // shown in a message box and marked handled. All others stay unhandled. If showing
                // the box throws, Handled is left unset.
                if (ex != null && ex.StackTrace != null && ex.StackTrace.Contains("PublishGraphWithNameNoRedirect"))
                {
                    try
                    {
                        LorraVoApplication.Instance.MessageBoxService.Show(new MessageBoxTextData(LocalizationHelper.GetLocalizedString("LorraVo", "RayPlug_DialogReport_Error"), System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxButton.OK) { More = ex.Message });
                        
                        Log.Error(LocalizationHelper.GetLocalizedString("LorraVo", "RayPlug_DialogReport_Error"), ex);
                        args.Handled = true;
                    }
                    catch { }
                }
            };
            // This event is raised when an exception cannot otherwise be handled. This lets the AppDomain log the exception.
            System.AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // This handler only logs the exception as fatal and does not keep the process
                // alive.
                Exception ex = (Exception)args.ExceptionObject;
                Log.Fatal(LocalizationHelper.GetLocalizedString("LorraVo", "RayPlug_DialogReport_Error"), ex);
            };

            // Reports temporary-file work on the splash screen at progress value 5.
            SplashScreenHelper.SetProgress(LocalizationHelper.GetLocalizedString("LorraVo", "SplashScreenTempFiles"), 5);

            // If no license is returned, startup stops here: the splash screen is closed and no
            // main window is created.
            if (LorraVo.License.LicenseService.Instance.GetLicense(null, true, true) == null)
            {
                SplashScreenHelper.CloseSplashScrean();
                return;
            }
            
            // Started in a virtual machine's guest (behind the licence check): runs for the host's server, without a window.
            if (RemoteClientService.Instance.Host != null)
            {
                SplashScreenHelper.CloseSplashScrean();
                // When a remote host is set, the process exits with the code returned by the
                // remote client's Run, and no main window is shown.
                Environment.Exit(RemoteClientService.Instance.Run());
            }

            try
            {
                // The main window receives the same raw arguments that were parsed above.
                MainWindow mainWindowView = new MainWindow(e.Args);
                mainWindowView.Show();
                SplashScreenHelper.CloseSplashScrean();
            }
            catch (Exception ex)
            {
                // A failure while creating or showing the main window is logged as fatal, not
                // rethrown; the splash screen is closed and the application ends with exit code -1.
                Log.Fatal(LocalizationHelper.GetLocalizedString("LorraVo", "AppMainWindowException"), ex);
                SplashScreenHelper.CloseSplashScrean();
                Shutdown(-1);
            }
        }

        /// <summary>
        /// Copies the PasswordBox's SecurePassword into its DataContext when that is a
        /// PasswordInput; any other DataContext is ignored.
        /// </summary>
        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordInput passwordInput = ((PasswordBox)sender).DataContext as PasswordInput;
            if (passwordInput == null)
                return;

            passwordInput.Password = ((PasswordBox)sender).SecurePassword;
        }

        /// <summary>
        /// Gives keyboard focus to a TextBox as soon as it has loaded.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox != null)
            {
                textBox.Focus();
            }
        }

        /// <summary>
        /// Gives keyboard focus to a PasswordBox as soon as it has loaded.
        /// </summary>
        private void PasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            if (passwordBox != null)
            {
                passwordBox.Focus();
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1:
                    break;
            }
        }

        /// <summary>
        /// Removes temporary files on every normal application exit.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            //Cleanup Temp
            DirectoryHelper.CleanUpTempFiles();
        }
    }
}
