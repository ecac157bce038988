/*
 * Checks whether any email configuration records exist through an OData query and, when the result
 * set is empty, creates three default records with synchronous create calls. A failed call goes
 * through ReportError, which tries to pull a nested error message out of the JSON response. A
 * thrown exception goes through ExceptionHandler, which flattens the inner-exception chain. Both
 * end in ShowUserMessage. CheckForExistingRecord is the entry point, and the query callback
 * carries its own try block.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Json;
using System.Text;
using System.Windows.Browser;

using TelriNia.Prirator.CRM;

namespace TelriNia.Xrm.PowerPack.PowerEmailConfiguration
{
    public class InsertDefaultConfigValues
    {

       public InsertDefaultConfigValues()
        {
        }

        public void CheckForExistingRecord()
        {
            try
            {
                // The $select keeps each returned row to its id, since only the number of rows is
                // used.
                const string QUERY = "pmkinet_emailconfigurations?$select=pmkinet_emailconfigurationid";
                var callback = new CrmODataService.RestQueryCallback(DefaultConfigQueryCallback);
                CrmODataService.RetrieveMultiple(QUERY, callback);

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
        }


        void DefaultConfigQueryCallback(string returnedData, bool success, string exceptionMessage)
        {
            if (!success)
            {
                ReportError(returnedData, exceptionMessage);
                return;

            }
            try
            {
                JsonObject results = (JsonObject)JsonValue.Parse(returnedData);
                // Reads the d.results array of the response. An empty array means no configuration
                // exists, while even one existing record skips all three inserts. A missing key
                // throws and lands in ExceptionHandler.
                if (results["d"]["results"].Count == 0)
                {
                // if no record exists, insert the default records

                   InsertDefaultRecord("Replacement Default HTML", "{\"body_value\":\"{body}\"}", "100000000") ;
                   InsertDefaultRecord("Default HTML Wrapper", "{\"html_value\":\"{html}\"}", "100000000");
                   InsertDefaultRecord("Default CSS", "{\"html_value\":\"{html}\"}", "100000000");

                }

            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }

        }


        /// <summary>
        /// Puts record_name in the configuration name, config_type in pmkinet_name and
        /// config_properties as given into a JSON body. It posts that body with CreateSync and
        /// reads the results, exception and resultCode properties of the returned script object.
        /// </summary>
        void InsertDefaultRecord(string record_name, string config_properties, string config_type)
        {

            JsonObject record = new JsonObject
            {
                 {"pmkinet_config_properties",config_properties},
                 {"pmkinet_configuration_name",record_name},
                 {"pmkinet_name", config_type}
    
            };

            //Serialize into JSON
            String serializedJson = record.ToString();

            ScriptObject result = CrmODataService.CreateSync("pmkinet_emailconfigurations", serializedJson);


             var data = (string)result.GetProperty("results");
              string error = (string)result.GetProperty("exception");
              // resultCode is cast to bool; false sends the returned text and exception message to
              // ReportError.
              bool success = (bool)result.GetProperty("resultCode");

                   if (!success)
                       ReportError(data, error);
                   else
                   {
                       JsonValue.Parse(data);
                   }

        }

        /// <summary>
        /// Tries to read error.error.message from the response JSON and append it on a new line. If
        /// parsing or a cast throws, the raw response text is appended instead, so the message is
        /// shown either way.
        /// </summary>
        void ReportError(string errorMessage, string exceptionMessage)
        {
            try
            {
                JsonObject jsonOb = (JsonObject)JsonValue.Parse(errorMessage);
                jsonOb = (JsonObject)jsonOb["error"];
                if (jsonOb != null)
                {
                    jsonOb = (JsonObject)jsonOb["error"];
                    if (jsonOb != null)
                    {
                        var message = jsonOb["message"];
                        if (message != null)
                            exceptionMessage = exceptionMessage + "\n" + (string)message;
                    }
                }
            }
            catch
            {
                exceptionMessage = exceptionMessage + "\nError Message: " + errorMessage;
            }
            ShowUserMessage(exceptionMessage);
        }



        /// <summary>
        /// Walks ex and then each InnerException until null, appending message and stack trace for
        /// each level, outermost first.
        /// </summary>
        void ExceptionHandler(Exception ex)
        {
            StringBuilder message = new StringBuilder();
            while (null != ex)
            {
                message.Append(string.Empty);
                message.AppendLine(ex.Message);
                message.AppendLine(ex.StackTrace);
                ex = ex.InnerException;
            }
            ShowUserMessage(message.ToString());
        }

        void ShowUserMessage(string resultMessage)
        {
            // BeginInvoke queues the message box on the UI dispatcher whatever thread calls this,
            // and returns before the box appears.
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                MessageBox.Show(resultMessage, "PowerPack Message", MessageBoxButton.OK);
            });
        }
    }
}
