/*
 * View model for the compatible components page: it reuses the base class with the model's
 * compatible types and entries and passes no password-box setter, so Edit never writes a
 * PasswordBox here.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;
using Obrotro.LTSRAssistant.BusinessLogic;
using Obrotro.LTSRAssistant.UI.Common;
using Obrotro.LTSRAssistant.UI.Models;
using Obrotro.LTSRAssistant.Utilities;

namespace Obrotro.LTSRAssistant.UI.Pages
{
    class CompatibleComponentsPageViewModel : ComponentsPageViewModelBase
    {
        public CompatibleComponentsPageViewModel() :
            base(Model.CompatibleComponentTypes, Model.CompatibleComponents)
        {
        }
    }
}
