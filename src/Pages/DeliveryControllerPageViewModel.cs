/*
 * Backs the page where the user enters the delivery controller address, which is stored directly
 * in the shared model. Each change, and the initial value at construction, is validated and sorted
 * into empty, invalid or valid. All three states turn Next off, so only a successful connection
 * test of the current address enables it. The test runs on a thread-pool thread, and its results
 * are marshalled back through the dispatcher and posted to the message queue under the same key.
 */
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.Utilities;
using System;
using System.Windows;
using System.Windows.Input;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    public class DeliveryControllerPageViewModel : PageViewModelBase
    {
        #region Properties

        public string DeliveryController
        {
            get
            {
                return Model.DeliveryController;
            }
            set
            {
                // Only a real change is stored and validated, so setting the same value again does
                // not reset a verified connection.
                if (Model.DeliveryController != value)
                {
                    Model.DeliveryController = value;
                    RaisePropertyChanged("DeliveryController");

                    try
                    {
                        // Validation runs first, and the empty check is reached only when it does
                        // not throw. The exception message becomes the page's error.
                        Model.ValidateDeliveryControllerAdminAddress(value);

                        if (string.IsNullOrEmpty(Model.DeliveryController))
                        {
                            EntryIsEmpty();
                        }
                        else
                        {
                            EntryIsValid();
                        }
                    }
                    catch (GenericLTSRAssistantException ex)
                    {
                        EntryIsInvalid(ex.Message);
                    }
                }
            }
        }

        public ICommand TestConnectionCmd { get; private set; }

        public DisplayableMessageQueue DisplayableMessages { get; private set; }

        #endregion

        public DeliveryControllerPageViewModel()
        {
            TestConnectionCmd = new RelayCommand(TestConnection);
            DisplayableMessages = new DisplayableMessageQueue();

            try
            {
                // Classifies the address the model already holds, so the page opens in the state
                // that matches it. Next ends up disabled in all three outcomes, overriding the
                // enabled Next from the base constructor.
                Model.ValidateDeliveryControllerAdminAddress(Model.DeliveryController);

                if (string.IsNullOrEmpty(Model.DeliveryController))
                {
                    EntryIsEmpty();
                }
                else
                {
                    EntryIsValid();
                }
            }
            catch (GenericLTSRAssistantException ex)
            {
                EntryIsInvalid(ex.Message);
            }
        }

        #region Methods

        private void TestConnection()
        {
            (TestConnectionCmd as RelayCommand).IsEnabled = false;
            // Next and Back stay off while the test runs. The finally block restores Back, and
            // only a verified result turns Next on.
            NextEnabled = false;
            BackEnabled = false;
            // A result is shown only if the address is still the one tested; an edit during the
            // test has already set the page's state for the new address.
            string address = Model.DeliveryController;
            DisplayableMessages.PostMessage("DeliveryController", Message.DeliveryControllerPage_TestConnProgress, DisplayableMessageQueue.SeverityLevel.Progress);

            Action testConn = delegate
            {
                try
                {
                    // Only GenericLTSRAssistantException is caught; any other exception skips the
                    // failure message but the finally block still re-enables Back, and Test while the
                    // address is unchanged.
                    Model.TestDeliveryControllerConnection();

                    // Results are applied on the UI thread, so they cannot interleave with the
                    // setter. For example, if the address changes from dc1 to dc2 mid-test, the
                    // setter has already run EntryIsValid for dc2, and the result for dc1 is
                    // dropped here.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        if (Model.DeliveryController == address)
                        {
                            ConnectionIsVerified();
                        }
                    });
                }
                catch (GenericLTSRAssistantException ex)
                {
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        if (Model.DeliveryController == address)
                        {
                            ConnectionIsFailed(ex.Message);
                        }
                    });
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        BackEnabled = true;
                        if (Model.DeliveryController == address)
                        {
                            (TestConnectionCmd as RelayCommand).IsEnabled = true;
                        }
                    });
                }
            };

            // Runs the test on a thread-pool thread so the UI keeps processing input, including
            // edits to the address.
            testConn.BeginInvoke(null, null);
        }

        private void EntryIsEmpty()
        {
            (TestConnectionCmd as RelayCommand).IsEnabled = false;
            NextEnabled = false;
            // Removes the message instead of posting one, so an empty field shows no error.
            DisplayableMessages.RemoveMessage("DeliveryController");
        }

        private void EntryIsInvalid(string errorMessage)
        {
            (TestConnectionCmd as RelayCommand).IsEnabled = false;
            NextEnabled = false;
            DisplayableMessages.PostMessage("DeliveryController", errorMessage, DisplayableMessageQueue.SeverityLevel.Error);
        }

        private void EntryIsValid()
        {
            (TestConnectionCmd as RelayCommand).IsEnabled = true;
            // A valid address still needs a passing test, so Next stays off and a reminder is
            // shown instead.
            NextEnabled = false;
            DisplayableMessages.PostMessage("DeliveryController", Message.DeliveryControllerPage_TestConnReminder, DisplayableMessageQueue.SeverityLevel.Info);
        }

        private void ConnectionIsVerified()
        {
            (TestConnectionCmd as RelayCommand).IsEnabled = true;
            // The only place on this page where Next is enabled.
            NextEnabled = true;
            DisplayableMessages.PostMessage("DeliveryController", Message.DeliveryControllerPage_TestConnPassed, DisplayableMessageQueue.SeverityLevel.Success);
        }

        private void ConnectionIsFailed(string errorMessage)
        {
            (TestConnectionCmd as RelayCommand).IsEnabled = true;
            // After a failure the Test command stays enabled so the test can be retried, while
            // Next remains disabled.
            NextEnabled = false;
            DisplayableMessages.PostMessage("DeliveryController", errorMessage, DisplayableMessageQueue.SeverityLevel.Error);
        }

        #endregion
    }
}
