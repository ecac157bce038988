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

            // Read with false here, while PowerPackRegistration reads it again with its
            // CrmLoginRequired flag, which the view model sets to true.
            OrganizationData org = ServerUtility.GetOrganizationData(false);
            _viewModel = new PowerEmailConfigurationViewModel(org.Id.ToString(), org.Name);
            this.DataContext = _viewModel;
            SetupGrid.OnJumpSelected += SetupGrid_OnJumpSelected;

            // Starts after the view model has begun its own setup query; the two queries run
            // independently and either may answer first.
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
        /// Selects the first setup property, in the grid's order, whose name after the setup prefix starts with the letter, on its page
        /// </summary>
        private void SetupGrid_OnJumpSelected(string jumpedTo)
        {
            PagedCollectionView view = SetupGrid.ItemsSource as PagedCollectionView;
            if (view == null) return;

            string start = PowerEmailConfigurationViewModel.prefix + jumpedTo;
            //The view only enumerates its current page, so look through the pages in turn
            int startPage = view.PageIndex;
            // Rounds up: 11 items with a page size of 5 give 3 pages. A page size of 0 counts as a
            // single page.
            int pages = view.PageSize > 0 ? (view.ItemCount + view.PageSize - 1) / view.PageSize : 1;
            for (int page = 0; page < pages; page++)
            {
                view.MoveToPage(page);
                // Case is ignored, so "s" and "S" both reach setup_smtpservername.
                PropertyItem item = view.OfType<PropertyItem>().FirstOrDefault(p => p.Name != null && p.Name.StartsWith(start, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    SetupGrid.SelectedItem = item;
                    SetupGrid.ScrollIntoView(item, null);
                    return;
                }
            }
            // Reached only when nothing matched: the view returns to the page it was on.
            view.MoveToPage(startPage);
        }
        #endregion
    }
}
