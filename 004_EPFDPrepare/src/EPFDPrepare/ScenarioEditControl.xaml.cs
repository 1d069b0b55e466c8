/*
 * Scenario editor view; Bind makes the given view model its DataContext for the XAML bindings.
 */
using System.Windows.Controls;

namespace EPFDPrepare
{
    public partial class ScenarioEditControl : UserControl
    {
        public ScenarioEditControl() => InitializeComponent();
        public void Bind(ScenarioEditViewModel vm) => DataContext = vm;
    }
}
