using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TelriNia.Xrm.PowerPack.PowerEmailConfiguration
{
    /// <summary>
    /// 
    /// MainPage
    /// 
    /// The PowerEmail configuration page: setup properties and registration
    /// 
    /// </summary>
    public partial class MainPage : UserControl
    {
        private PowerEmailConfigurationViewModel _viewModel;

        public MainPage()
        {
            InitializeComponent();

            OrganizationData org = ServerUtility.GetOrganizationData(false);
            _viewModel = new PowerEmailConfigurationViewModel(org.Id.ToString(), org.Name);
            this.DataContext = _viewModel;
            SetupGrid.OnJumpSelected += SetupGrid_OnJumpSelected;

            new InsertDefaultConfigValues().CheckForExistingRecord();
        }

        #region Event Handlers

        private void SaveSetup_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveSetup();
        }

        private void RetrieveRegistration_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.RetrieveRegistration();
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Submit();
        }

        private void Unsubscribe_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Unsubscribe();
        }

        /// <summary>
        /// Selects the first setup property whose name starts with the letter, on its page
        /// </summary>
        private void SetupGrid_OnJumpSelected(string jumpedTo)
        {
            PropertyItem item = _viewModel.SetupProperties.FirstOrDefault(p => p.Name != null && p.Name.StartsWith(jumpedTo, StringComparison.OrdinalIgnoreCase));
            if (item == null) return;

            PagedCollectionView view = SetupGrid.ItemsSource as PagedCollectionView;
            if (view != null && view.PageSize > 0)
            {
                view.MoveToPage(_viewModel.SetupProperties.IndexOf(item) / view.PageSize);
            }
            SetupGrid.SelectedItem = item;
            SetupGrid.ScrollIntoView(item, null);
        }
        #endregion
    }
}
