/*
 * Code-behind for a Silverlight page that shows, adds, deletes and selects images through a
 * multiple-image control backed by an asynchronous image service client. The constructor wires the
 * control's events and the client's completion events, and takes _entityId from the organization
 * data. Add and delete send a request, and their completion handlers show any error and then start
 * a fresh retrieve. The retrieve handler loads the returned collection into the control and sets
 * it to Normal. Select and other actions are passed to an ApplyImage script function on the
 * hosting web page.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages;
using TelriNia.Xrm.PowerPack;
using PowerEmailMultipleImageUploader.Controls;
using PowerEmailMultipleImageUploader.Converters;
using System.Windows.Browser;
using System.Json;
using System.Reflection;


namespace PowerEmailMultipleImageUploader
{
    public partial class MainPage : UserControl
    {
        #region private var
        private ImageClient _imgClient;
        private ObservableCollection<ImageItem> _images;

        /// <summary>
        /// _entityId is the key passed to every service call. It starts as the organization id, and
        /// SetDirectoryProperties can replace it with a folder path.
        /// </summary>
        private string _entityName = "";
        private string _entityId = "";

        #endregion

        #region constructor
        public MainPage()
        {
            InitializeComponent();
            _images = new ObservableCollection<ImageItem>();
            _mic.Loaded += new RoutedEventHandler(_mic_Loaded);
            _mic.OnAddClick += new MultipleImageControl.OnActionClickDelegate(_mic_OnAddClick);
            _mic.OnDeleteClick += new MultipleImageControl.OnActionClickDelegate(_mic_OnDeleteClick);
            _mic.OnOtherActionClick += new MultipleImageControl.OnActionClickDelegate(_mic_OnOtherActionClick);
            _imgClient = new ImageClient();
            _imgClient.RetrieveCompleted += new EventHandler<RetrieveCompletedEventArgs>(imgClient_RetrieveCompleted);
            _imgClient.SaveCompleted += new EventHandler<SaveCompletedEventArgs>(_imgClient_SaveCompleted);
            _imgClient.DeleteCompleted += new EventHandler<DeleteCompletedEventArgs>(_imgClient_DeleteCompleted);

            OrganizationData org = ServerUtility.GetOrganizationData(false);
            _entityId = org.Id.ToString();

            

        }
        #endregion

        #region Event Handlers
        void _mic_Loaded(object sender, RoutedEventArgs e)
        {
            // Select mode is turned on only when the quickcreate application resource exists and
            // converts to true.
            if (Application.Current.Resources["quickcreate"] != null && System.Convert.ToBoolean(Application.Current.Resources["quickcreate"]))
                _mic.IsInSelectMode = true;

            // The state is set before the async call, so the control stays in Retrieve until
            // imgClient_RetrieveCompleted sets Normal.
            _mic.State = MultipleImageUploaderStates.Retrieve;
            _imgClient.RetrieveAsync(_entityId, true, "");
        }


        void _mic_OnOtherActionClick(object sender, ActionEventArgs e)
        {
            if (e.Action == ClickAction.Select)
            {
                // For Select, the script gets the action name plus the first selected image's
                // name, which assumes at least one image is selected. Other actions pass only the
                // action name.
                HtmlPage.Window.Invoke("ApplyImage", e.Action.ToString(), ((ImageItem)_mic.SelectedImages[0]).Name);
            }
            else
            {
                HtmlPage.Window.Invoke("ApplyImage", e.Action.ToString());
            }
        }

        void _imgClient_DeleteCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error WCF", MessageBoxButton.OK);
            // The list is retrieved again even after an error, so the control is refreshed from
            // the server either way.
            _imgClient.RetrieveAsync(_entityId, true, "");
            _mic.State = MultipleImageUploaderStates.Retrieve;
        }

        void _mic_OnDeleteClick(object sender, ActionEventArgs e)
        {
            _imgClient.DeleteAsync(_entityId, e.Images);
        }

        void _imgClient_SaveCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error WCF", MessageBoxButton.OK);
            _imgClient.RetrieveAsync(_entityId, true, "");
            _mic.State = MultipleImageUploaderStates.Retrieve;
        }

        void _mic_OnAddClick(object sender, ActionEventArgs e)
        {
            // Add state is set after the save request goes out, and _imgClient_SaveCompleted later
            // moves the control to Retrieve.
            _imgClient.SaveAsync(_entityId, e.Images, "");
            _mic.State = MultipleImageUploaderStates.Add;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region events ImageClient

        void imgClient_RetrieveCompleted(object sender, RetrieveCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error WCF", MessageBoxButton.OK);
            }
            else
            {
                // An error log reported by the service ends the handler before Result is read,
                // leaving the current images and state unchanged.
                if (!string.IsNullOrEmpty(e.Errorlog))
                {
                    MessageBox.Show(e.Errorlog, "Error WCF", MessageBoxButton.OK);
                    return;
                }

                // The returned collection replaces the control's source as a whole rather than
                // being merged.
                _images = e.Result;
                _mic.ImagesSource = _images;
                _mic.State = MultipleImageUploaderStates.Normal;
            }
        }
        #endregion

        #region methods


        /// <summary>
        /// Reads folderpath, directory and requiredirectory from a synchronous OData query result
        /// and uses them to set _entityId. Any failure, including a missing property or a wrong
        /// cast, is shown in a message box rather than thrown.
        /// </summary>
        private void ProcessImages()
        {
            try
            {

                string query = "file?$select=typecode";

                ScriptObject json = CrmODataService.RetrieveMultipleSync(query);

                string folderPath = (string)json.GetProperty("folderpath");
                string directory = (string)json.GetProperty("directory");
                bool requireDirectory = (bool)json.GetProperty("requiredirectory");

                SetDirectoryProperties(folderPath, requireDirectory, directory);
            }
            catch (Exception ex)
            {
                ErrorMessage(ex);
            }
        }

        /// <summary>
        /// Sets the sub-directory that the image calls use: the folder path, or its directory when one is required.
        /// </summary>
        private void SetDirectoryProperties(string folderPath, bool requireDirectory, string directory)
        {
            // Example: folderPath "a" and directory "b" give "a/b" when requireDirectory is true,
            // and just "a" when it is false.
            _entityId = requireDirectory ? folderPath + "/" + directory : folderPath;
        }

        void ErrorMessage(Exception ex)
        {
            // Only the outer message and the first inner message are shown. Deeper inner
            // exceptions and stack traces are dropped, unlike Helper.ConvertToString.
            string content = "Error: " + ex.Message;
            if (ex.InnerException != null)
            {
                content += "\r\nInner: " + ex.InnerException.Message;
            }
            ShowErrorMessage(content);
        }

        void ShowErrorMessage(string content)
        {
            MessageBox.Show(content);
        }

        #endregion


    }
}
