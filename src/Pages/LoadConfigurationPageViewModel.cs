/*
 * Backs the page where the user picks a scan configuration option and, for options other than
 * Normal, a configuration file path. Both values are stored directly in the shared model. A path
 * change is validated, the outcome is kept in mIsFilePathInvalid and shown as an error message,
 * and both setters recompute whether Next is enabled. Next asks the model to load the
 * configuration and returns false when loading fails.
 */
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.UI.Models;
using Obrotro.LTSRAssistant.Utilities;
using System.Windows.Input;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    public class LoadConfigurationPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// True after the last validated path failed. It starts false, so a path that passes
        /// validation in the constructor needs no update.
        /// </summary>
        private bool mIsFilePathInvalid;

        #region Properties

        public Model.ConfigurationOption CurrentConfigurationOption
        {
            get
            {
                return Model.CurrentConfigurationOption;
            }
            set
            {
                if (Model.CurrentConfigurationOption != value)
                {
                    Model.CurrentConfigurationOption = value;
                    RaisePropertyChanged("CurrentConfigurationOption");
                    UpdateNextButtonState();
                }
            }
        }

        public string ScanConfigurationFile
        {
            get
            {
                return Model.ScanConfigurationFile;
            }
            set
            {
                if (Model.ScanConfigurationFile != value)
                {
                    try
                    {
                        Model.ValidateFilePath(value);
                        mIsFilePathInvalid = false;
                        DisplayableMessages.RemoveMessage("ScanConfigurationFile");
                    }
                    catch (GenericLTSRAssistantException ex)
                    {
                        mIsFilePathInvalid = true;
                        DisplayableMessages.PostMessage("ScanConfigurationFile", ex.Message, DisplayableMessageQueue.SeverityLevel.Error);
                    }
                    finally
                    {
                        // Stored in the finally block so an invalid path is still kept and shown
                        // in the field, with its error posted beside it.
                        Model.ScanConfigurationFile = value;
                        RaisePropertyChanged("ScanConfigurationFile");
                    }

                    UpdateNextButtonState();
                }
            }
        }

        public DisplayableMessageQueue DisplayableMessages { get; private set; }

        public ICommand BrowseCmd { get; private set; }

        #endregion

        public LoadConfigurationPageViewModel()
        {
            BrowseCmd = new RelayCommand(Browse);
            DisplayableMessages = new DisplayableMessageQueue();

            try
            {
                // Validates whatever path the model already holds. On success the flag keeps its
                // default of false and no message is posted.
                Model.ValidateFilePath(Model.ScanConfigurationFile);
            }
            catch (GenericLTSRAssistantException ex)
            {
                mIsFilePathInvalid = true;
                DisplayableMessages.PostMessage("ScanConfigurationFile", ex.Message, DisplayableMessageQueue.SeverityLevel.Error);
            }

            UpdateNextButtonState();
        }

        #region Overridden Methods

        public override bool Next()
        {
            try
            {
                // Loading runs whatever option is chosen and can fail even for a path that passed
                // validation. Its error is posted under the path's message key, and the method
                // returns false.
                Model.LoadScanConfiguration();
                return true;
            }
            catch (GenericLTSRAssistantException ex)
            {
                DisplayableMessages.PostMessage("ScanConfigurationFile", ex.Message, DisplayableMessageQueue.SeverityLevel.Error);
            }

            return false;
        }

        #endregion

        #region Methods

        private void Browse()
        {
            using (System.Windows.Forms.OpenFileDialog browseDlg = new System.Windows.Forms.OpenFileDialog())
            {
                browseDlg.Filter = "Scan configuration files|*.xml";

                if (browseDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Assigned through the property so a browsed file goes through the same
                    // validation and Next update as a typed path.
                    ScanConfigurationFile = browseDlg.FileName;
                }
            }
        }

        private void UpdateNextButtonState()
        {
            // Normal needs no file, while any other option needs a non-empty path that passed
            // validation. For example, a non-Normal option with an empty path gives false, and the
            // same option with a validated path gives true.
            NextEnabled = (CurrentConfigurationOption == Model.ConfigurationOption.Normal
                            || (!string.IsNullOrEmpty(ScanConfigurationFile) && !mIsFilePathInvalid));
        }

        #endregion
    }
}
