/*
 * Update-available dialog with a do-not-show choice. Yes saves that choice into the application's
 * config file, opens the support article, closes with true and shuts the application down. No just
 * closes the window. The saved flag is the same appSettings key that the host reads before it
 * shows this dialog.
 */
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.Utilities;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;

namespace Obrotro.LTSRAssistant.UI.Windows
{
    /// <summary>
    /// Interaction logic for VersionCheckWindowView.xaml
    /// </summary>
    public partial class VersionCheckWindowView
    {
        public ICommand NoCommand { get; private set; }
        public ICommand YesCommand { get; private set; }

        /// <summary>
        /// The do-not-show choice; it is saved only by Yes.
        /// </summary>
        public bool Checked { get; set; }

        public string BodyInfo { get; set; }

        public string TitleInfo { get; set; }



        public VersionCheckWindowView(string dialogTitle, string dialogMessage)
        {
            InitializeComponent();
            MouseLeftButtonDown += (c, e) => DragMove();
            this.DataContext = this;

            Checked = false;
            BodyInfo = dialogMessage;
            YesCommand = new RelayCommand(YesAction, true);
            NoCommand = new RelayCommand(NoAction, true);
            TitleInfo = dialogTitle;
        }
        /// <summary>
        /// Edits the running application's config file directly with LINQ to XML rather than
        /// through the configuration API.
        /// </summary>
        private void SetDoNotShowUpdateDialogFlag(bool value)
        {
            try
            {
                string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                XDocument configDoc = XDocument.Load(configFile);

                XElement configurationSection = configDoc.Element("configuration");
                if (configurationSection != null)
                {
                    XElement appSettings = configurationSection.Element("appSettings");
                    if (appSettings != null)
                    {
                        // Every add element under appSettings whose key attribute equals
                        // DoNotShowUpdateDialog; elements without a key are skipped.
                        var matchingSettings = from c in appSettings.Descendants("add")
                                               let xAttribute = c.Attribute("key")
                                               where xAttribute != null && xAttribute.Value.Equals("DoNotShowUpdateDialog")
                                               select c;

                        // When there are duplicates, only the first is updated; when there are
                        // none, a new add element is appended.
                        if (matchingSettings.Count() > 0)
                        {
                            // bool.ToString writes "True" or "False", which the host's
                            // bool.TryParse reads back.
                            matchingSettings.FirstOrDefault().Attribute("value").Value = value.ToString();
                        }
                        else
                        {
                            appSettings.Add(new XElement("add", new XAttribute("key", "DoNotShowUpdateDialog"), new XAttribute("value", value.ToString())));
                        }
                    }
                }

                // The file is saved even when configuration or appSettings is missing; in that
                // case it is rewritten unchanged.
                configDoc.Save(configFile);
                // Without the refresh, ConfigurationManager would keep serving its cached
                // appSettings, and the host would keep seeing the old flag.
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or a denied write, is logged and swallowed,
                // so Yes still goes on to open the browser and exit.
                Logger.TraceException(MethodBase.GetCurrentMethod().Name, ex, true);
            }
        }


        private void YesAction()
        {
            // Store the do-not-show choice for the update dialog.
            SetDoNotShowUpdateDialogFlag(Checked);
            // DialogResult is set before the browser opens and the application shuts down, so the
            // dialog has already closed with true.
            this.DialogResult = true;

            // Open URL in default browser.
            System.Diagnostics.Process.Start("https://support.vendor.example/article/KB209577");

            // Exit the LTSRAssistant
            Application.Current.Shutdown();
        }


        private void NoAction(object sender)
        {
            // No DialogResult is set, so ShowDialog returns false, and the do-not-show choice is
            // discarded.
            Close();
        }
    }
}
