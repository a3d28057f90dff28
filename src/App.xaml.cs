using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Obrotro.LTSRAssistant.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
