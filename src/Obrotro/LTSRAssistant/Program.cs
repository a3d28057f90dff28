/*
 * Starts the desktop application. A static constructor hooks assembly resolution so that
 * dependency DLLs can be loaded from resources embedded in the executable. Main then enables a
 * native exception handler if a matching redistributable is found, allows one running instance per
 * session through a named mutex, initializes the shared LTSRAssistantService with logging settings
 * and assembly metadata, and runs the WPF App until it exits. Certificate-pinning events from the
 * service are answered by a modal dialog on its own STA thread while the raising thread waits. The
 * service is shut down after the UI loop ends, and DisableExceptionHandler is called on every exit
 * path from Main, whether or not enabling succeeded.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.Common;
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI;
using Obrotro.LTSRAssistant.UI.Windows;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant
{
    internal class Program
    {
        // Needed to load the System.Management.Automation dependency from embedded resource.
        static Program()
        {
            // Registered in the static constructor, which runs before Main's body, so the handler
            // is in place before any startup code asks for an embedded assembly.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Called when the runtime cannot find an assembly. It matches the simple name plus ".dll"
        /// against the ends of the manifest resource names and uses the first hit. For example, a
        /// request for "Foo, Version=..., Culture=neutral" looks for a resource ending in
        /// "Foo.dll". Returning null leaves the load failed.
        /// </summary>
        public static Assembly CurrentDomain_AssemblyResolve(
            object sender,
            ResolveEventArgs args)
        {
            var dllName = new AssemblyName(args.Name).Name + ".dll";
            var execAssembly = Assembly.GetExecutingAssembly();
            var resource = execAssembly.GetManifestResourceNames().FirstOrDefault(rn => rn.EndsWith(dllName));
            if (resource == null)
            {
                return null;
            }
            using (Stream stream = execAssembly.GetManifestResourceStream(resource))
            {
                // The whole resource is read into a buffer sized from the stream length and loaded
                // from memory, so the assembly needs no file on disk.
                var assemblyData = new Byte[stream.Length];

                stream.Read(assemblyData, 0, assemblyData.Length);

                return Assembly.Load(assemblyData);
            }
        }

        /// <summary>
        /// WPF windows and the WinForms message box both need the main thread to be a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The result is ignored; startup continues whether or not the native handler could be
            // enabled.
            TryInitializeAndEnableExceptionHandler();
            // A zero timeout makes WaitOne test the mutex without blocking: if another instance
            // holds it, this one shows a message and exits at once.
            int mutexWaitTimeout = 0;

            try
            {
                // The Local\ prefix scopes the mutex to the current session, so one instance can
                // run per logged-on session. The using block holds it for the whole UI run.
                using (var runOnceMutex = new Mutex(false, @"Local\" + StaticMethods.AssemblyName))
                {
                    if (!runOnceMutex.WaitOne(mutexWaitTimeout, false))
                    {
                        var mesg = String.Format(Message.Application_Already_Running, Message.ApplicationName);
                        MessageBox.Show(mesg, Message.ApplicationName, MessageBoxButtons.OK);
                    }
                    else
                    {
                        // Exceptions should be written to CDF and log file.
                        var loggingConfiguration =
                            new LoggingConfiguration { LogToCDF = true, LogToFile = true };

                        // The pinning handler is attached before Initialize, so it is in place for
                        // any pinning event raised from then on.
                        var ltsrAssistantService = LTSRAssistantService.Instance;
                        var execAssembly = typeof(Program).Assembly;

                        // Handle certificate pinning events.
                        ltsrAssistantService.CertificatePinningEvent += ProcessCertificatePinningEvent;

                        // Initialize the Log.                        
                        ltsrAssistantService.Initialize(
                            loggingConfiguration,
                            StaticMethods.GetAssemblyName(execAssembly),
                            StaticMethods.GetAssemblyVersion(execAssembly),
                            StaticMethods.GetAssemblyFileVersion(execAssembly, ".EXE"),
                            StaticMethods.Description,
                            StaticMethods.GetProductTitle(execAssembly),
                            StaticMethods.GetDeploymentDate(execAssembly),
                            StaticMethods.AppTempDirectory,
                            StaticMethods.AppDataDirectory);

                        // Start the UI.
                        try
                        {
                            // Run blocks until the application exits. The finally shuts the
                            // service down even if the UI throws, and the exception then still
                            // reaches the outer handlers.
                            var app = new UI.App();

                            app.InitializeComponent();

                            app.Run();
                        }
                        finally
                        {
                            ltsrAssistantService.Shutdown();
                        }
                    }
                }
            }
            catch (GenericLTSRAssistantException genericLTSRAssistantException)
            {
                // We have a good idea of why this exception occurred.                
                MessageBox.Show(
                    genericLTSRAssistantException.Message,
                    Message.ApplicationName,
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
            }
            catch (Exception exc)
            {
                // Unexpected exceptions are logged under the App type name before being shown; a
                // GenericLTSRAssistantException is caught first and only shown.
                Logger.TraceException(typeof(Obrotro.LTSRAssistant.UI.App).FullName, exc, true, true);

                // Exception occurred during startup.                
                MessageBox.Show(
                    exc.Message,
                    Message.ApplicationName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                Utilities.GalretiaEH.GalretiaEH.DisableExceptionHandler();
            }
        }

        /// <summary>
        /// Handle certificate pinning events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ProcessCertificatePinningEvent(object sender, CertificatePinningEventArgs e)
        {
            // The event may be raised off the UI thread. A new STA thread hosts the modal window,
            // and Join blocks the caller so that AbortConnection is set before this handler
            // returns.
            var thread = new System.Threading.Thread(
                () =>
                {
                    // This runs in a separate thread.
                    var window = new CertificatePinWindowView(e.RequestUri, e.Certificate);

                    window.ShowDialog();

                    // A DialogResult of false or null, for example closing the window, aborts the
                    // connection; only an explicit true lets it continue.
                    e.AbortConnection = window.DialogResult != true;                    
                });

            // We need to set the apartment state to STA in order for the window's ShowDialog to work.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);

            // Start executing this thread.
            thread.Start();

            // Wait for the thread to end and return the result.
            thread.Join();
        }

        /// <summary>
        /// Enables the native handler only when the VS2013 redistributable for the detected
        /// architecture is installed: x64 checks the 64-bit package, x32 the 32-bit one, and any
        /// other architecture leaves it off. Returns whether the handler was enabled.
        /// </summary>
        private static bool TryInitializeAndEnableExceptionHandler()
        {
            // Detect processor architecture
            var currentProcessorArchitecture = CommonUtils.GetProcessorArchitecture();

            // Detect 64-bit OS
            bool isExceptionHandlerEnabled = currentProcessorArchitecture == GalretiaProcessorArchitecture.x64
                                            ? DependencyUtilities.IsVS2013RedistInstalled(
                                                64, currentProcessorArchitecture)
                                            : currentProcessorArchitecture == GalretiaProcessorArchitecture.x32
                                                  ? DependencyUtilities.IsVS2013RedistInstalled(
                                                      32,
                                                      currentProcessorArchitecture)
                                                  : false;

            if (isExceptionHandlerEnabled)
            {
                Utilities.GalretiaEH.GalretiaEH.InitializeAndEnableExceptionHandler(true);
            }
            return isExceptionHandlerEnabled;
        }
    }
}
