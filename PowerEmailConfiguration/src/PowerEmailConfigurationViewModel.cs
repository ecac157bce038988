/*
 * Loads, creates and saves the setup values for the email configuration, which are stored as
 * name/value records in the CRM entity dyn_datafeeds, and presents them to the view as an
 * observable collection. The constructor wires up a PowerPackRegistration that calls back into
 * this class through IRegistration, then starts an asynchronous OData query. The query's callback
 * fills SetupProperties, or seeds default records when none exist. SaveSetup writes back only
 * values that differ from the copy taken at load time. Errors from either path end in a message
 * box raised on the UI dispatcher, which also clears IsBusy.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using TelriNia.Xrm.PowerPack;
using TelriNia.Xrm.PowerPack.Business;
using System.Collections.ObjectModel;
using TelriNia.Xrm.PowerPack.Service;
using TelriNia.Xrm.PowerPack.Response;
using System.Windows.Browser;
using System.Json;

namespace TelriNia.Xrm.PowerPack.PowerEmailConfiguration
{
    /// <summary>
    /// 
    /// View Model Implementation: PowerEmailConfigurationViewModel
    /// 
    /// </summary>
    public partial class PowerEmailConfigurationViewModel: INotifyPropertyChanged,IRegistration
    {
        #region Properties

        /// <summary>
        /// Name prefix shared by every setup record, as in setup_smtpservername.
        /// </summary>
        internal const string prefix = "setup_";
        /// <summary>
        /// Registration helper that receives this instance as its IRegistration and reports back
        /// through RegistrationMessage and RegistrationResponse.
        /// </summary>
        private PowerPackRegistration _registration;
        private string _progress="";
        ObservableCollection<PropertyItem> _setupProperties = new ObservableCollection<PropertyItem>();
        private bool _isBusy=false;
        private string _organizationGuid=string.Empty;
        private string _organizationName=string.Empty;
        /// <summary>
        /// The setup query starts at the end of construction, so SetupProperties is empty and
        /// IsBusy is true until the OData callback runs.
        /// </summary>
        public PowerEmailConfigurationViewModel(string OrganizationGuid,string OrganizationName)
        {
            _registration = new PowerPackRegistration(this);
            _registration.CrmLoginRequired = true;
            // Only IsBusy and empty-name changes from the registration are passed on, as a change
            // of the Registration property.
            _registration.PropertyChanged += new PropertyChangedEventHandler(_registration_PropertyChanged);
            _organizationGuid = OrganizationGuid;
            _organizationName = OrganizationName;
            RetrieveSetup();
        }

        public string Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }
        public PowerPackRegistration Registration
        {
            get { return _registration; }
        }
        //Determines whether to show the payment section
        public Boolean ShowPaymentSection
        {
            get
            {
                // When the registration is subscribed or on trial, the section follows
                // ActionIsBuy; in any other state it is shown. For example, an unsubscribed
                // non-trial registration returns true whatever ActionIsBuy holds.
                return (_registration.Status == RegistrationStatus.Subscribed || _registration.Trial) ? _registration.ActionIsBuy : true;
            }
        }
        public string Status
        {
            get
            {
                return "Registration Status: " + _registration.Status;
            }
        }
        /// <summary>
        /// IsBusy Property
        /// </summary>
        public Boolean IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        /// <summary>
        /// SetupProperties Collection
        /// </summary>
        public ObservableCollection<PropertyItem> SetupProperties
        {
            get { return _setupProperties; }
            set { _setupProperties = value; RaisePropertyChanged("SetupProperties"); }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising with an empty name tells bindings that every property may have changed, which
        /// RegistrationResponse relies on.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        #region IRegistration Members

        public string PowerPackCode
        {
            get { return "PEC"; }
        }

        public ConfigurationEntity ConfigKey
        {
            get
            {
                // A new ConfigurationEntity is built on each read, describing dyn_datafeeds with
                // dyn_name as the key column and dyn_config as the value column, both values left
                // empty.
                ConfigurationEntity config = new ConfigurationEntity();
                config.EntityName = "dyn_datafeeds";
                config.PrimaryKey = "dyn_datafeedid";
                config.POName = "dyn_name";
                config.PONameValue =  "";
                config.POValue = "dyn_config";
                config.POValueValue = "";
                return config;
            }
        }
        public void RegistrationMessage(string message)
        {
            Progress = message;
        }
        public void RegistrationResponse(Boolean success, string message)
        {
            // Refreshes all bindings, including Status and ShowPaymentSection, which have no
            // setters of their own to raise changes.
            this.RaisePropertyChanged("");
            if (!success)
            {
                MessageBox.Show(message);
            }
            else
            {
            }
        }
        public void RetrieveRegistration()
        {
            _registration.Retrieve();
        }
        public void Submit()
        {
            _registration.Submit();
        }
        public void Unsubscribe()
        {
            _registration.Unsubscribe();
        }
        #endregion

        #region Custom Methods
        /// <summary>
        /// RetrieveSetup
        /// 
        /// Retrieves input properities for current PowerPak Code
        /// </summary>
        public  void RetrieveSetup()
        {
            try
            {
                // IsBusy stays true after this method returns and is cleared by the callback or by
                // the error dialog.
                this.IsBusy = true;
                // Selects every dyn_datafeeds record whose name begins with setup_.
                String queryString = "dyn_datafeeds?$filter=startswith(dyn_name,'setup_')";
                CrmODataService.RestQueryCallback callback = new CrmODataService.RestQueryCallback(RetrieveSetupCallback);
                // The call returns before the data arrives; RetrieveSetupCallback receives the raw
                // JSON with a success flag and message.
                CrmODataService.RetrieveMultiple(queryString, callback);

            }
            catch (Exception ex)
            {
                //Formatting exception messages
                General_ExceptionHandling(ex);
            }
        }

        /// <summary>
        /// RetrieveSetupCallback
        /// 
        /// Fills the setup properties from the retrieved dyn_datafeed records, or creates them when there are none
        /// </summary>
        /// <param name="json"></param>
        /// <param name="success"></param>
        /// <param name="message"></param>
        private void RetrieveSetupCallback(string json, bool success, string message)
        {
            if (!success)
            {
                General_ExceptionMessage(json, message);
                return;
            }
            try
            {
                // The response is expected to hold a d object with a results array. A different
                // shape throws and is routed to General_ExceptionHandling.
                JsonArray results = (JsonArray)JsonValue.Parse(json)["d"]["results"];
                // Clearing first means a repeated retrieve replaces the list rather than appending
                // duplicates.
                _setupProperties.Clear();
                foreach (JsonValue entity in results)
                {
                    PropertyItem item = new PropertyItem();
                    item.Id = new Guid((string)entity["dyn_datafeedid"]);
                    item.Name = (string)entity["dyn_name"];
                    item.Value = ParseValue(entity["dyn_config"]);
                    // OValue keeps the loaded value so Save can detect edits by comparison.
                    item.OValue = item.Value;
                    _setupProperties.Add(item);
                }

                // An empty result means no setup exists yet, so defaults are created synchronously
                // before IsBusy is cleared.
                if (_setupProperties.Count == 0)
                    CreateSetup();

                this.IsBusy = false;
            }
            catch (Exception ex)
            {
                //Formatting exception messages
                General_ExceptionHandling(ex);
            }
        }

        /// <summary>
        /// SaveSetup
        /// 
        /// Saves input properities for current PowerPak Code
        /// </summary>
        public void SaveSetup()
        {
            try
            {
                this.IsBusy = true;
                // Each item is saved with a synchronous update call. An exception stops the loop,
                // so later items stay unsaved and the dialog resets IsBusy.
                foreach (PropertyItem item in _setupProperties)
                    Save(item);
                this.IsBusy = false;

            }
            catch (Exception ex)
            {
                //Formatting exception messages
                General_ExceptionHandling(ex);
            }
        }
        
        /// <summary>
        /// registration_PropertyChanged
        /// 
        /// Fires when a property changes on the underlying registration object
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _registration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Only passing along certain events
            if (e.PropertyName == "IsBusy" || e.PropertyName == "")
            {
                RaisePropertyChanged("Registration");
            }
        }

        /// <summary>
        /// Creates eight default records one after another. A failed create shows a dialog and the
        /// remaining creates still run.
        /// </summary>
        private void CreateSetup()
        {
            CreateConfigProperty("setup_smtpservername", "smtp.gmail.com");
            CreateConfigProperty("setup_smtpserverport", "587");
            CreateConfigProperty("setup_loginemailaddress", "your address@gmail.com");
            CreateConfigProperty("setup_sourceemailaddress", "your address@gmail.com");
            CreateConfigProperty("setup_sourcenickname", "mynickname");
            CreateConfigProperty("setup_password", "your password");
            CreateConfigProperty("setup_property_workflowname", "none");
            CreateConfigProperty("setup_property_emailtemplatename", "none");

        }

        /// <summary>
        /// CreateConfigProperty
        /// 
        /// Creates a dyn_datafeed record holding a setup property and adds it to the setup properties
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void CreateConfigProperty(String name, String value)
        {
            JsonObject jsonBody = new JsonObject();
            jsonBody["dyn_name"] = name;
            jsonBody["dyn_config"] = value;
            string jsonString = jsonBody.ToString();
            // Synchronous create; the returned script object carries results, exception and
            // resultCode properties.
            ScriptObject CreateResult = CrmODataService.CreateSync("dyn_datafeeds", jsonString);
            String postData = (String)CreateResult.GetProperty("results");
            String ex = (String)CreateResult.GetProperty("exception");
            bool resultCode = (bool)CreateResult.GetProperty("resultCode");
            if (resultCode == true)
            {
                JsonValue created = JsonValue.Parse(postData);
                // The password record is written to CRM but kept out of SetupProperties, so it is
                // not shown or saved through this collection.
                if (name != "setup_password")
                {
                    // The new record's id is read from d.dyn_datafeedid in the create response, so
                    // later updates can target it.
                    Guid id = new Guid((string)created["d"]["dyn_datafeedid"]);
                    PropertyItem item = new PropertyItem();
                    item.Id = id;
                    item.Name = name;
                    item.Value = value;
                    _setupProperties.Add(item);
                }
            }
            else
                General_ExceptionMessage(postData, ex);
        }


        void Save(PropertyItem item)
        {
            // Only changed values are sent. Loaded items whose Value still equals OValue cost no
            // call.
            if (!item.Value.Equals(item.OValue))
            {
                JsonObject jsonBody = new JsonObject();
                jsonBody["dyn_config"] = item.Value;
                string jsonString = jsonBody.ToString();

                var result = CrmODataService.UpdateSync(item.Id.ToString(), "dyn_datafeeds", jsonString);
                String postData = (String)result.GetProperty("results");
                String ex = (String)result.GetProperty("exception");
                bool resultCode = (bool)result.GetProperty("resultCode");
                if (resultCode == true)
                {
                    // Recording the saved value makes a second SaveSetup skip this item until it
                    // is edited again.
                    item.OValue = item.Value;
                }
                else
                    General_ExceptionMessage(postData, ex);
            }
        }


        /// <summary>
        /// ParseValue
        /// 
        /// For object representing a single(string/image)
        /// </summary>
        /// <param name="entityElement"></param>
        /// <returns></returns>
        private string ParseValue(JsonValue entityElement)
        {

            string result = "";

            if (entityElement != null)
            {
                // Flattens a JSON attribute to text. Arrays and unrecognised objects give an empty
                // string, numbers their JSON text, and strings or booleans a string cast.
                switch (entityElement.JsonType)
                {
                    case JsonType.Array:
                        result = "";
                        break;
                    case JsonType.Number:
                        result = entityElement.ToString();
                        break;
                    case JsonType.String:
                    case JsonType.Boolean:
                        result = (String)entityElement;
                        break;
                    case JsonType.Object:
                        // Option set and money values are objects with a Value member, so the
                        // method recurses into that member. For example, a money object whose
                        // Value is 12.5 yields the string 12.5.
                        if ((string)entityElement["__metadata"]["type"] == "Microsoft.Crm.Sdk.Data.Services.optionsetvalue")
                            result = ParseValue(entityElement["Value"]);
                        else if ((string)entityElement["__metadata"]["type"] == "Microsoft.Crm.Sdk.Data.Services.money")
                            result = ParseValue(entityElement["Value"]);
                        break;
                }
            }

            return result;
        }


        /// <summary>
        /// General_ExceptionHandling
        /// 
        /// Handles exceptions when making calls to CRM entities. Presents a dialog box to the user
        /// </summary>
        /// <param name="ex"></param>
        private void General_ExceptionHandling(Exception ex)
        {
            string message = "";
            StringBuilder sb = new StringBuilder();

            // Walks the inner exception chain, writing message and stack trace for each level.
            // Every level after the first is preceded by the InnerException marker set in the
            // previous pass.
            while (null != ex)
            {
                sb.Append(message);
                sb.AppendLine(ex.Message);
                sb.AppendLine(ex.StackTrace);
                message = ex.InnerException != null ? "---InnerException: " : "";
                ex = ex.InnerException;
            }
            this.OpenPowerPackDialog(sb.ToString());
        }


        /// <summary>
        /// General_ExceptionMessage
        /// 
        /// General Crm Entity exceptions handling
        /// </summary>
        /// <param name="json"></param>
        /// <param name="message"></param>
        private void General_ExceptionMessage(string json, string message)
        {
            try
            {
                // Looks for text at error.exception.value in the response. When found, it is
                // appended to the message after Details:.
                JsonObject error = (JsonObject)JsonValue.Parse(json);
                error = (JsonObject)error["error"];
                if (error != null)
                {
                    error = (JsonObject)error["exception"];
                    if (error != null)
                    {
                        JsonValue detail = error["value"];
                        if (detail != null)
                            message = message + " Details: " + (string)detail;
                    }
                }
            }
            catch
            {
                // Any parse or cast failure, such as a non-JSON response, appends the raw response
                // text instead.
                message = message + " Response: " + json;
            }
            this.OpenPowerPackDialog(message);
        }

        /// <summary>
        /// OpenPowerPackDialog
        /// 
        /// shows a dialogbox when exceptions occur
        /// </summary>
        /// <param name="message"></param>
        private void OpenPowerPackDialog(string message)
        {
            // BeginInvoke queues the dialog on the UI thread, so this can be called from OData
            // callbacks. It also clears IsBusy for every error path that reaches it.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                IsBusy = false;
                MessageBox.Show(message, "PowerEmailConfiguration", MessageBoxButton.OK);
            });
        }
        #endregion

    }
}
