/*
 * Holds the wizard button state shared by every page view model: text, visibility and enabled
 * flags for Back, Next and Cancel, with defaults set in the constructor. Only the two enabled
 * flags raise change notifications, and only when their value actually changes. The text and
 * visibility properties do not notify, so a subclass that changes them after binding must raise
 * the notification itself. Every page reaches the single Model.Instance through the static Model
 * property, so values one page stores are visible to the others.
 */
using Obrotro.LTSRAssistant.Messages;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.UI.Models;
using System.Windows;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    public abstract class PageViewModelBase : PropertyChangedNotifier
    {
        private bool mNextEnabled;

        private bool mBackEnabled;

        public string BackTxt { get; protected set; }

        public Visibility BackVisibility { get; protected set; }

        public bool BackEnabled
        {
            get
            {
                return mBackEnabled;
            }
            protected set
            {
                if (value != mBackEnabled)
                {
                    mBackEnabled = value;
                    RaisePropertyChanged("BackEnabled");
                }
            }
        }

        public string NextTxt { get; protected set; }

        public Visibility NextVisibility { get; protected set; }

        public bool NextEnabled
        {
            get
            {
                return mNextEnabled;
            }
            protected set
            {
                if (value != mNextEnabled)
                {
                    mNextEnabled = value;
                    RaisePropertyChanged("NextEnabled");
                }
            }
        }

        public string CancelTxt { get; protected set; }

        public Visibility CancelVisibility { get; protected set; }

        protected static Model Model
        {
            get
            {
                return Model.Instance;
            }
        }

        public PageViewModelBase()
        {
            BackTxt = Message.BackBtnTxt_Back;
            BackVisibility = Visibility.Visible;
            BackEnabled = true;

            NextTxt = Message.NextBtnTxt_Next;
            NextVisibility = Visibility.Visible;
            NextEnabled = true;

            CancelTxt = Message.CancelBtnTxt_Cancel;
            CancelVisibility = Visibility.Visible;
        }

        #region Methods

        /// <summary>
        /// Back and Next report through their return value whether the page accepts the move. These
        /// defaults always accept, and subclasses override them to refuse.
        /// </summary>
        public virtual bool Back()
        {
            return true;
        }

        public virtual bool Next()
        {
            return true;
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to stop work of their own.
        /// </summary>
        public virtual void Cancel()
        {
        }

        #endregion
    }
}
