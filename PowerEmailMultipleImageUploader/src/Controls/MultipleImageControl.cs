using ImageTools;
using ImageTools.IO.Bmp;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Png;
using PowerEmailMultipleImageUploader.ImageResizer;
using PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PowerEmailMultipleImageUploader.Controls
{
    /// <summary>
    /// A list of image thumbnails with Add and Delete buttons or, in select mode, Select and Cancel
    /// buttons. It never changes the image list itself: adding, deleting and selecting are left to
    /// handlers of the three click events.
    /// </summary>
    [TemplateVisualState(Name = "Retrieve", GroupName = "DefaultStates")]
    [TemplateVisualState(Name = "Delete", GroupName = "DefaultStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "DefaultStates")]
    [TemplatePart(Name = "PART_MainGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_DeleteButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_AddButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ImagesThumbnails", Type = typeof(ListBox))]
    [TemplateVisualState(Name = "DragOver", GroupName = "DefaultStates")]
    [TemplateVisualState(Name = "DragOut", GroupName = "DefaultStates")]
    [TemplatePart(Name = "PART_SelectButton", Type = typeof(Button))]
    [TemplateVisualState(Name = "Add", GroupName = "DefaultStates")]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(Button))]

    public class MultipleImageControl : Control
    {

        #region Private Fields

        private ListBox _lstbImages;
        private Button _btnDelete;
        private Button _btnAdd;
        private Button _btnSelect;
        private Button _btnCancel;
        private Grid _gridMain;
        private Image _imgPreview;
        private OnActionClickDelegate _onAddClick;
        private OnActionClickDelegate _onDeleteClick;
        private OnActionClickDelegate _onOtherActionClick;

        #endregion

        #region Constructors

        public MultipleImageControl ()
        {
        	this.DefaultStyleKey = typeof(MultipleImageControl);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Every template part is optional. A part missing from the template leaves its field null
        /// and gets no handlers or mode settings.
        /// </summary>
        public override void OnApplyTemplate ()
        {
            base.OnApplyTemplate ();

            /// Grab any controls you need here, and hook up any events.
            /// The standard convention is to use the same control names in the template as outlined below.
            /// For example, the ListBox should be titled PART_ImagesThumbnails and the Add button should be titled PART_AddButton etc.

            //ImagesListBox
            if (GetTemplateChild("PART_ImagesThumbnails") != null)
            {
                _lstbImages = GetTemplateChild("PART_ImagesThumbnails") as ListBox;
                _lstbImages.SelectionChanged += _lstbImages_SelectionChanged;
                // Drag-and-drop adding is off in select mode, and only one image can be picked at
                // a time.
                _lstbImages.AllowDrop = !IsInSelectMode;

                if (IsInSelectMode)
                    _lstbImages.SelectionMode = SelectionMode.Single;

                _lstbImages.DragEnter += _lstbImages_DragEnter;
                _lstbImages.DragLeave += _lstbImages_DragLeave;
                _lstbImages.Drop += _lstbImages_Drop;
            }

            //AddButton
            if (GetTemplateChild("PART_AddButton") != null)
            {
                _btnAdd = GetTemplateChild("PART_AddButton") as Button;
                _btnAdd.Click += _btnAdd_Click;

                // Button visibility is set once here from the current mode. Later mode changes are
                // handled by IsInSelectModeValueChanged.
                if(IsInSelectMode)
                _btnAdd.Visibility = Visibility.Collapsed;

            }

            //DeleteButton
            if (GetTemplateChild("PART_DeleteButton") != null)
            {
                _btnDelete = GetTemplateChild("PART_DeleteButton") as Button;
                // Delete stays disabled until the selection becomes non-empty.
                _btnDelete.IsEnabled = false;
                _btnDelete.Click += _btnDelete_Click;
                if(IsInSelectMode)
                _btnDelete.Visibility = Visibility.Collapsed;
            }

            //Grid
            if (GetTemplateChild("PART_MainGrid") != null)
            {
                _gridMain = GetTemplateChild("PART_MainGrid") as Grid;
               
            }

            //PRreview Image
            if (GetTemplateChild("PART_PreviewImage") != null)
            {
                _imgPreview = GetTemplateChild("PART_PreviewImage") as Image;
                
            }

            if (GetTemplateChild("PART_SelectButton") != null)
            {
                _btnSelect = GetTemplateChild("PART_SelectButton") as Button;
                _btnSelect.Click += _btnSelect_Click;
                // Select and Cancel are only ever made visible here. Outside select mode they keep
                // whatever visibility the template gives them.
                if (IsInSelectMode)
                    _btnSelect.Visibility = Visibility.Visible;
            }

            if (GetTemplateChild("PART_CancelButton") != null)
            {
                _btnCancel = GetTemplateChild("PART_CancelButton") as Button;
                _btnCancel.Click += _btnCancel_Click;
                if (IsInSelectMode)
                    _btnCancel.Visibility = Visibility.Visible;
            }
        }

        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            /// Fire the events that have subscribers.
            if (_onOtherActionClick != null)
            {
                // Cancel and Select carry no images. Handlers read the chosen image from
                // SelectedImages.
                var args = new ActionEventArgs();
                args.Action = ClickAction.Cancel;
                _onOtherActionClick(sender, args);
            }
        }

        private void _btnSelect_Click(object sender, RoutedEventArgs e)
        {
            /// Fire the events that have subscribers.
            if (_onOtherActionClick != null)
            {
                var args = new ActionEventArgs();
                args.Action = ClickAction.Select;
                _onOtherActionClick(sender, args);
            }
        }

        #endregion

        #region Protected Methods



        private void _lstbImages_Drop(object sender, DragEventArgs e)
        {
            State = MultipleImageUploaderStates.DragOut;
            // Dropped files arrive as FileInfo[] under DataFormats.FileDrop. The drag highlight is
            // cleared first, and the state then moves on to Add if anyone handles OnAddClick.
            InvokeOnAddEventFired(e.Data.GetData(DataFormats.FileDrop) as FileInfo[]);
        }

        private void _lstbImages_DragLeave(object sender, DragEventArgs e)
        {
            State = MultipleImageUploaderStates.DragOut;
        }

        private void _lstbImages_DragEnter(object sender, DragEventArgs e)
        {
            State = MultipleImageUploaderStates.DragOver;
        }

        private void InvokeOnAddEventFired(FileInfo[] files)
        {
            /// Fire the events that have subscribers.
            if (_onAddClick != null)
            {
                // The Add state is entered only when there is a subscriber. Without one, dropped
                // or picked files are ignored.
                State = MultipleImageUploaderStates.Add;
                var args = new ActionEventArgs ();
                foreach (FileInfo file in files)
                {
                    // The extension is matched as a substring of the lowercased accepted list.
                    // With the default list, ".png" is found at index 1 and ".jpeg" at index 6.
                    // Files that do not match are skipped silently.
                    if (AcceptedFileExtensions.ToLower().IndexOf(file.Extension.ToLower()) > 0)
                    {
                        var item = new ImageItem();
                        item.Name = file.Name;

                        // Each image is scaled to the ImageMaxWidth and ImageMaxHeight bounds
                        // before it is encoded.
                        MemoryStream ms = ResizeFile(file.OpenRead(), file.Extension);

                        //Encode Base64 before returning
                        ms.Seek(0, SeekOrigin.Begin);
                        var imgBytes = new byte[ms.Length];
                        ms.Read(imgBytes, 0, imgBytes.Length);
                        // Images travel as Base64 text in ImageItem.Image. The preview in
                        // _lstbImages_SelectionChanged decodes this same format.
                        item.Image = System.Convert.ToBase64String(imgBytes);
                        item.Type = ImageType.Full;
                        args.Images.Add(item);
                    }
                }

                // Raised even when no file passed the extension check. In that case Images is
                // empty.
                _onAddClick(this, args);
            }
        }

        /// <summary>
        /// The double bounds are rounded by Convert.ToInt32 to the nearest integer, with halves
        /// going to even: 800.6 becomes 801 and 800.5 becomes 800.
        /// </summary>
        private MemoryStream ResizeFile(FileStream file, string extension)
        {
            var imgResize = new ImageResizer.ImageResizer(file, Convert.ToInt32(ImageMaxWidth), Convert.ToInt32(ImageMaxHeight), extension);
            return imgResize.GetNewImageStream();
        }

        private void _btnDelete_Click(object sender, RoutedEventArgs e)
        {
            /// Fire the events that have subscribers.
            if (_onDeleteClick != null)
            {
                // Fires only when there is a subscriber and at least one image is selected.
                if (_lstbImages.Items != null && _lstbImages.SelectedItems.Count > 0)
                {
                    State = MultipleImageUploaderStates.Delete;
                    var args = new ActionEventArgs();
                    // The selection is copied into the args, so handlers get their own list rather
                    // than the live SelectedItems.
                    for (int i = 0; i < _lstbImages.SelectedItems.Count; i++)
                    {
                        args.Images.Add((ImageItem)_lstbImages.SelectedItems[i]);
                    }

                    _onDeleteClick(sender, args);
                }
            }
        }

        private void _btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            /// Set filters for file extension and default file extension 
            dialog.Filter = @"Image files | " + AcceptedFileExtensions + "|All files (*.*) | *.*";
            dialog.FilterIndex = 1;
            dialog.Multiselect = true;
            /// Display OpenFileDialog by calling ShowDialog method 
            if (dialog.ShowDialog() == true)
            {
                InvokeOnAddEventFired(dialog.Files as FileInfo[]);
            }
        }

        private void _lstbImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection enables both Delete and Select, and an empty selection disables both.
            if (_lstbImages.SelectedItems.Count > 0)
            {
                _btnDelete.IsEnabled = true;
                _btnSelect.IsEnabled = true;
                if (_imgPreview != null)
                {
                    //Convert image
                    try
                    {
                        // When several images are selected, only the first one is previewed.
                        var selectedImageItem = (_lstbImages.SelectedItems[0]) as ImageItem;
                        byte[] data = Convert.FromBase64String(selectedImageItem.Image);
                        MemoryStream ms = new MemoryStream(data);
                        BitmapImage image = new BitmapImage();
                        image.SetSource(ms);
                        _imgPreview.Source = image;
                    }
                    catch (Exception)
                    {
                        // Any decoding failure, such as text that is not Base64 or bytes
                        // BitmapImage cannot read, shows the packaged no_image.png instead.
                        var converter = new ImageSourceConverter();
                        _imgPreview.Source = converter.ConvertFromString(@"/PowerEmailMultipleImageUploader;component/Content/Image/no_image.png") as ImageSource;

                    }
                    
                }
                
            }
            else
            {
                _btnDelete.IsEnabled = false;
                _btnSelect.IsEnabled = false;
                if (_imgPreview != null)
                {
                    // An empty selection clears the preview.
                    _imgPreview.Source = null;
                }
            }
        }

        #endregion

        #region Dependancy Properties

        /// <summary>
        /// The dependency property which holds the DataTemplate for displaying the ListBoxItem.
        /// </summary>
        public static readonly DependencyProperty ImagesTemplateProperty =
            DependencyProperty.Register("ImagesTemplate", typeof(DataTemplate), typeof(MultipleImageControl), new PropertyMetadata (null));

        /// <summary>
        /// The dependency property which holds the ItemsSource for the ListBox.
        /// </summary>
        public static readonly DependencyProperty ImagesSourceProperty =
            DependencyProperty.Register("ImagesSource", typeof(System.Collections.IEnumerable), typeof(MultipleImageControl), new PropertyMetadata (null));

        /// <summary>
        /// The dependency property which holds the AcceptedFileExtensions for the FileDialog.
        /// </summary>
        public static readonly DependencyProperty AcceptedFileExtensionsProperty =
            DependencyProperty.Register("AcceptedFileExtensions", typeof(string), typeof(MultipleImageControl), new PropertyMetadata ("*.png;*.jpeg;*.jpg;*.gif;*.bmp"));

        /// <summary>
        /// Every state change drives a visual state of the same name as the enum member, so the
        /// template needs Normal, DragOver, DragOut, Add, Delete and Retrieve states.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(MultipleImageUploaderStates), typeof(MultipleImageControl), new PropertyMetadata(MultipleImageUploaderStates.Normal, StateValueChanged));

        /// <summary>
        /// The mode can change after the template is applied. The change callback repeats the part
        /// settings made in OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty IsInSelectModeProperty =
            DependencyProperty.Register("IsInSelectMode", typeof(bool), typeof(MultipleImageControl), new PropertyMetadata(false, IsInSelectModeValueChanged));

        /// <summary>
        /// The dependency property which holds the image max height for resizing.
        /// </summary>
        public static readonly DependencyProperty ImageMaxHeightProperty =
            DependencyProperty.Register("ImageMaxHeight", typeof(double), typeof(MultipleImageControl), new PropertyMetadata(0.0));

        /// <summary>
        /// The dependency property which holds the ImageMaxWidth for the resizing.
        /// </summary>
        public static readonly DependencyProperty ImageMaxWidthProperty =
            DependencyProperty.Register("ImageMaxWidth", typeof(double), typeof(MultipleImageControl), new PropertyMetadata (0.0));

        /// <summary>
        /// Gets/sets the DataTemplate for displaying the ListBoxItem.
        /// </summary>
        public DataTemplate ImagesTemplate
        {
            get { return (DataTemplate) GetValue(ImagesTemplateProperty); }
            set { SetValue(ImagesTemplateProperty, value); }
        }

        /// <summary>
        /// Gets/sets the ItemsSource to be used in the ListBox.
        /// </summary>
        public System.Collections.IEnumerable ImagesSource
        {
            get { return (System.Collections.IEnumerable) GetValue(ImagesSourceProperty); }
            set { SetValue(ImagesSourceProperty, value); }
        }

        /// <summary>
        /// Gets/sets the string of accepted file extensions to be used for the file dialog.
        /// </summary>
        public string AcceptedFileExtensions
        {
            get { return (string) GetValue(AcceptedFileExtensionsProperty); }
            set { SetValue(AcceptedFileExtensionsProperty, value); }
        }

        public MultipleImageUploaderStates State
        {
            get { return (MultipleImageUploaderStates) GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        private static void StateValueChanged (DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var ctl = o as MultipleImageControl;
                // The enum name is the visual state name, so DragOver goes to "DragOver".
                ctl.ChangeVisualState(((MultipleImageUploaderStates) e.NewValue).ToString (), true);
            }
        }

        public bool IsInSelectMode
        {
            get { return (bool)GetValue(IsInSelectModeProperty); }
            set { SetValue(IsInSelectModeProperty, value); }
        }

        /// <summary>
        /// Callback for DependencyPropertyChanged.
        /// </summary>
        private static void IsInSelectModeValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var ctl = o as MultipleImageControl;

                // Before the template is applied _lstbImages is null and nothing is changed here.
                // OnApplyTemplate reads IsInSelectMode later instead.
                if (ctl._lstbImages != null)
                {
                    if ((bool)e.NewValue)
                    {
                        ctl._lstbImages.AllowDrop = false;
                        ctl._lstbImages.SelectionMode = SelectionMode.Single;
                        ctl._btnAdd.Visibility = Visibility.Collapsed;
                        ctl._btnDelete.Visibility = Visibility.Collapsed;
                        ctl._btnSelect.Visibility = Visibility.Visible;
                        ctl._btnCancel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Leaving select mode restores Extended selection, so several images can
                        // be deleted at once.
                        ctl._lstbImages.SelectionMode = SelectionMode.Extended;
                        ctl._lstbImages.AllowDrop = true;
                        ctl._btnAdd.Visibility = Visibility.Visible;
                        ctl._btnDelete.Visibility = Visibility.Visible;
                        ctl._btnSelect.Visibility = Visibility.Collapsed;
                        ctl._btnCancel.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ImageMaxHeight for the resizing.
        /// </summary>
        /// <value>the image max height used for the resizing.</value>
        public double ImageMaxHeight
        {
            get { return (double) GetValue(ImageMaxHeightProperty); }
            set { SetValue(ImageMaxHeightProperty, value); }
        }
         
        /// <summary>
        /// Gets the ImageMaxWidth for the resizing.
        /// </summary>
        /// <value>the image max width used for the resizing.</value>
        public double ImageMaxWidth
        {
            get { return (double) GetValue(ImageMaxWidthProperty); }
            set { SetValue(ImageMaxWidthProperty, value); }
        }

        /// <summary>
        /// This is the list box's live SelectedItems, not a copy. It is null until the template has
        /// been applied.
        /// </summary>
        public IList SelectedImages
        {
            get
            {
                if (_lstbImages != null)
                    return _lstbImages.SelectedItems;
                else
                    return null;
            }
            

        }
        #endregion
        
        #region Events

        /// <summary>
        /// The events are backed by explicit fields so the click handlers can check for subscribers
        /// before building any args.
        /// </summary>
        public event OnActionClickDelegate OnAddClick
        {
            add { _onAddClick += value; }
            remove { _onAddClick -= value; }
        }

        public event OnActionClickDelegate OnDeleteClick
        {
            add { _onDeleteClick += value; }
            remove { _onDeleteClick -= value; }
        }

        public event OnActionClickDelegate OnOtherActionClick
        {
            add { _onOtherActionClick += value; }
            remove { _onOtherActionClick -= value; }
        }

        #region event delegate types

        public delegate void OnActionClickDelegate(object sender, ActionEventArgs e);

        #endregion

        #endregion
        
        #region Private Methods

        /// <summary>
        /// If the template has no state of that name, GoToState changes nothing.
        /// </summary>
        private void ChangeVisualState(string state, bool useTransitions)
        {
            VisualStateManager.GoToState(this, state, useTransitions);
            System.Diagnostics.Debug.WriteLine("Changed state to.... " + state);
        }

        #endregion

    }
}
