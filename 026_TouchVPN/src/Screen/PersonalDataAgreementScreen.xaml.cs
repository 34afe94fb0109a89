/*
 * Screen view bound through its DataContext to a view model that Unity assigns through the
 * Dependency property.
 */
using System.Windows.Controls;
using TouchVPN.ViewModel.Screen;
using Unity;

namespace TouchVPN.Screen
{
    public partial class PersonalDataAgreementScreen : UserControl
    {
        public PersonalDataAgreementScreen()
        {
            InitializeComponent();
        }

        [Dependency]
        public PersonalDataAgreementScreenViewModel PersonalDataAgreementScreenViewModel
        {
            get { return DataContext as PersonalDataAgreementScreenViewModel; }
            // Assigning null clears the source of the bindings.
            set { DataContext = value; }
        }
    }
}
