/*
 * A DataGrid whose template may supply a paging border, a DataPager, a page-details text block and
 * a JumpLetterBar. OnApplyTemplate finds these parts. ShowPages and ShowJumpBar show or collapse
 * the border and the bar at that point, again on Loaded, and whenever either property changes.
 * Letter clicks on the bar are forwarded through this grid's own OnJumpSelected event. While
 * ShowPages is true, each layout pass wraps the items source in a PagedCollectionView if needed
 * and restyles cells in sorted columns, and selection changes refresh the range text from the
 * pager.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows;

namespace TelriNia.Prirator.CRM.UserControls
{
    public class PODataGrid : DataGrid
    {
        public PODataGrid() 
        {
            this.DefaultStyleKey = typeof(PODataGrid);
            this.Loaded += new RoutedEventHandler(PODataGrid_Loaded);
            this.LayoutUpdated += new EventHandler(PODataGrid_LayoutUpdated);
            this.SelectionChanged += new SelectionChangedEventHandler(PODataGrid_SelectionChanged);
            this.MouseMove += new MouseEventHandler(PODataGrid_MouseMove);
        }

        /// <summary>
        /// Both flags default to false, so the paging border and the jump bar start collapsed until
        /// set to true.
        /// </summary>
        public static readonly DependencyProperty ShowPagesProperty = DependencyProperty.Register("ShowPages", typeof(bool), typeof(PODataGrid), new PropertyMetadata(false, OnShowPagesChanged));
        public static readonly DependencyProperty ShowJumpBarProperty = DependencyProperty.Register("ShowJumpBar", typeof(bool), typeof(PODataGrid), new PropertyMetadata(false, OnShowJumpBarChanged));
        /// <summary>
        /// Defaults to 0; the range text below reads the DataPager's PageSize, not this property.
        /// </summary>
        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register("PageSize", typeof(int), typeof(PODataGrid), new PropertyMetadata(0));

        /// <summary>
        /// Template parts; each stays null when the template lacks it, so callers check for null
        /// first.
        /// </summary>
        private Border pageBorder;
        private TextBlock pageDetails;
        private JumpLetterBar jumpBar;
        private DataPager dataPager;

        public delegate void OnJumpSelectedDelegate(string jumpedTo);
        public event OnJumpSelectedDelegate OnJumpSelected;

        void PODataGrid_MouseMove(object sender, MouseEventArgs e) {
        }

        void PODataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Shows the current page's item range from the pager. With PageIndex 2, PageSize 10
            // and ItemCount 25 it gives "21 to 25 of 25 (n selected)", since 2*10+1 is 21 and the
            // minimum of 30 and 25 is 25.
            if (this.pageDetails != null && this.dataPager != null) this.pageDetails.Text = Convert.ToString((this.dataPager.PageIndex * this.dataPager.PageSize) + 1) + " to " + Convert.ToString(Math.Min(this.dataPager.PageSize * (this.dataPager.PageIndex + 1), this.dataPager.ItemCount)) + " of " + this.dataPager.ItemCount + " (" + this.SelectedItems.Count + " selected)";
        }

        /// <summary>
        /// Runs on every layout pass, so the whole cell-styling loop repeats whenever the grid lays
        /// out again.
        /// </summary>
        void PODataGrid_LayoutUpdated(object sender, EventArgs e) {
                if (sender != null) {
                    if (this.ShowPages && this.ItemsSource != null) {
                        // An existing wrapper is recognised by finding the type name in the
                        // source's ToString text. Otherwise the source is wrapped and assigned
                        // back, so later passes take the first branch instead of wrapping again.
                        PagedCollectionView pcv;

                        //set the background colors based on sorting
                        if (this.ItemsSource.ToString().IndexOf("PagedCollectionView") > -1) pcv = (PagedCollectionView)this.ItemsSource;
                        else {
                            pcv = new PagedCollectionView(this.ItemsSource);
                            this.ItemsSource = pcv;
                        }
                        // Any exception ends styling for this pass and is swallowed, leaving the
                        // cells styled so far as they are.
                        try {
                            for (int c = 0; c < this.Columns.Count; c++) {
                                int counter = 0; //GetItemAt counts within the page
                                while (counter < pcv.Count) {
                                    // Cells default to CellAlternatingRow. They switch to
                                    // CellPointer when the column's SortMemberPath matches a sort
                                    // description, and back to CellAlternatingRow when the row's
                                    // item is among the selected items. Sorted by Name, for
                                    // example, unselected rows get CellPointer in the Name column
                                    // only.
                                    Style pointerStyle = Application.Current.Resources["CellAlternatingRow"] as Style;
                                    for (int j = 0; j < pcv.SortDescriptions.Count; j++) {
                                        if (this.Columns[c].SortMemberPath == pcv.SortDescriptions[j].PropertyName) {
                                            pointerStyle = Application.Current.Resources["CellPointer"] as Style;
                                            for (int selIndex = 0; selIndex < this.SelectedItems.Count; selIndex++) {
                                                // Compares by reference with ==, so only the same
                                                // item instance counts as selected.
                                                if (this.SelectedItems[selIndex] == pcv.GetItemAt(counter)) pointerStyle = Application.Current.Resources["CellAlternatingRow"] as Style;
                                            }
                                        }
                                    }
                                    FrameworkElement fe = (Columns[c].GetCellContent(pcv.GetItemAt(counter)));
                                    // Climbs three visual parents from the cell content to reach
                                    // the DataGridCell. Content that is not realized, or a
                                    // different tree shape, yields null and the cell is skipped.
                                    DataGridCell dc = fe == null ? null : VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(fe))) as DataGridCell;
                                    if (dc != null) {
                                        dc.Style = pointerStyle;
                                    }
                                    counter++;
                                }

                            }

                        }
                        catch (Exception) { //to catch PageIndex change exception

                        }
                    }
                }
        }

        /// <summary>
        /// Reapplies both flags once loaded; the helpers do nothing while their parts are still
        /// null.
        /// </summary>
        void PODataGrid_Loaded(object sender, RoutedEventArgs e) {
            hidePages(this.ShowPages);
            hideJumpBar(this.ShowJumpBar);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            if (this.GetTemplateChild("pageBorder") != null) {
                this.pageBorder = this.GetTemplateChild("pageBorder") as Border;
            }
            if (this.GetTemplateChild("dataPager") != null) {
                this.dataPager = this.GetTemplateChild("dataPager") as DataPager;
            }
            if (this.GetTemplateChild("pageDetails") != null) {
                this.pageDetails = this.GetTemplateChild("pageDetails") as TextBlock;
            }
            if (this.GetTemplateChild("jumpBarHost") != null) {
                this.jumpBar = this.GetTemplateChild("jumpBarHost") as JumpLetterBar;
                // Subscribes so that letter clicks on the bar reach this grid's OnJumpSelected
                // through jumpBar_OnJumpSelected.
                this.jumpBar.OnJumpSelected += new JumpLetterBar.OnJumpSelectedDelegate(jumpBar_OnJumpSelected);
            }
            // Applies the current flags now, because any change made before the template was
            // applied found null parts and had no effect.
            hidePages(this.ShowPages);
            hideJumpBar(this.ShowJumpBar);
        }

        private void jumpBar_OnJumpSelected(string jumpedTo) {
            // Passes the letter on unchanged; with no subscriber it is dropped.
            if (this.OnJumpSelected != null) this.OnJumpSelected(jumpedTo);
        }


        //Show/Hide pages
        public bool ShowPages {
            get { return (bool)GetValue(ShowPagesProperty); }
            set { SetValue(ShowPagesProperty, value); }
        }

        private static void OnShowPagesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Static change callback; it casts the sender back to this grid and applies the new
            // value.
            PODataGrid pgd = (PODataGrid)o;
            pgd.hidePages((bool)e.NewValue);
        }

        //Show/Hide JumpBar
        public bool ShowJumpBar {
            get { return (bool)GetValue(ShowJumpBarProperty); }
            set { SetValue(ShowJumpBarProperty, value); }
        }

        private static void OnShowJumpBarChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            PODataGrid pgd = (PODataGrid)o;
            pgd.hideJumpBar((bool)e.NewValue);
        }

        /// <summary>
        /// True makes the jump bar visible and false collapses it; before the part is found, calls
        /// do nothing.
        /// </summary>
        private void hideJumpBar(bool toShow) {
            if (this.jumpBar != null) {
                if (toShow == true) this.jumpBar.Visibility = Visibility.Visible; else this.jumpBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// True makes the paging border visible and false collapses it, which also hides the pager
        /// and details it contains.
        /// </summary>
        private void hidePages(bool toShow) {
            if (this.pageBorder != null) {
                if (toShow == true) this.pageBorder.Visibility = Visibility.Visible; else this.pageBorder.Visibility = Visibility.Collapsed;
            }
        }

        public int PageSize {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }
    }
}
