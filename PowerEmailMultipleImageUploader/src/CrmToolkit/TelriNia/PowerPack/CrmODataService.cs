/*
 * Gives Silverlight code CRUD and query calls against a CRM OData REST endpoint by forwarding each
 * call to JavaScript functions in the hosting page. GetHost looks up a global TelriNia object on
 * the browser window and builds it on first use, so each public method only has to invoke a
 * function by name on it. The asynchronous methods hand a RestQueryCallback to the script, which
 * calls it when the XMLHttpRequest completes. The Sync variants block until the response arrives
 * and return the script's result object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization.Json;
using System.Json;
using System.Windows.Browser;

namespace TelriNia.Xrm.PowerPack
{
    public class CrmODataService
    {
        /// <summary>
        /// Receives the raw response text, whether the HTTP status counted as success (2xx or
        /// 1223), and the status text, in the order the script's AsyncRestRequest passes them.
        /// </summary>
        public delegate void RestQueryCallback(string json, bool success, string message);

        #region Create

        /// <summary>
        /// Sends entityJson as the POST body to base URL + '/' + odataSetName; returns at once and
        /// reports only through callback.
        /// </summary>
        public static void Create(string odataSetName, string entityJson, RestQueryCallback callback)
        {
            GetHost().Invoke("Create", odataSetName, entityJson, callback);
        }

        /// <summary>
        /// Returns the script's result object with results, exception and resultCode members; when
        /// send throws, results is empty, exception holds the error message and resultCode is
        /// false. The as-cast yields null if the script returns something that is not a script
        /// object.
        /// </summary>
        public static ScriptObject CreateSync(string odataSetName, string entityJson)
        {
            return GetHost().Invoke("CreateSync", odataSetName, entityJson) as ScriptObject;
        }

        #endregion

        #region Retrieve

        /// <summary>
        /// Builds base + '/' + set + "(guid'id')/" and adds ?$select=properties unless properties
        /// is an empty string; for example id abc, set AccountSet, properties Name gives
        /// .../AccountSet(guid'abc')/?$select=Name.
        /// </summary>
        public static void Retrieve(string id, string odataSetName, string properties, RestQueryCallback callback)
        {
            GetHost().Invoke("Retrieve", id, odataSetName, properties, callback);
        }

        public static ScriptObject RetrieveSync(string id, string odataSetName, string properties)
        {
            return GetHost().Invoke("RetrieveSync", id, odataSetName, properties) as ScriptObject;
        }

        #endregion

        #region Update

        /// <summary>
        /// Sends a POST carrying an X-HTTP-Method: MERGE header to the record URL, so the body is
        /// applied as a partial update.
        /// </summary>
        public static void Update(string id, string odataSetName, string entityJson, RestQueryCallback callback)
        {
            GetHost().Invoke("Update", id, odataSetName, entityJson, callback);
        }

        public static ScriptObject UpdateSync(string id, string odataSetName, string entityJson)
        {
            return GetHost().Invoke("UpdateSync", id, odataSetName, entityJson) as ScriptObject;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Sends a POST with no body and an X-HTTP-Method: DELETE header to the record URL
        /// set(guid'id').
        /// </summary>
        public static void Delete(string id, string odataSetName, RestQueryCallback callback)
        {
            GetHost().Invoke("Delete", id, odataSetName, callback);
        }

        public static ScriptObject DeleteSync(string id, string odataSetName)
        {
            return GetHost().Invoke("DeleteSync", id, odataSetName) as ScriptObject;
        }

        #endregion

        #region RetrieveMultiple

        /// <summary>
        /// query is appended verbatim after the base URL and a slash, so it must carry the set name
        /// and any options itself, for example AccountSet?$top=5.
        /// </summary>
        public static void RetrieveMultiple(string query, RestQueryCallback callback)
        {
            GetHost().Invoke("RetrieveMultiple", query, callback);
        }

        public static ScriptObject RetrieveMultipleSync(string query)
        {
            return GetHost().Invoke("RetrieveMultipleSync", query) as ScriptObject;
        }

        #endregion
        #region Script host set-up

        /// <summary>
        /// Reads window.TelriNia and builds it only when it is missing; if the page already defines
        /// a TelriNia object, that object is used as is and no script is evaluated.
        /// </summary>
        private static ScriptObject GetHost()
        {
            ScriptObject host = (ScriptObject)HtmlPage.Window.GetProperty("TelriNia");
            if (host == null)
            {
                InitializeScriptHost();
                host = (ScriptObject)HtmlPage.Window.GetProperty("TelriNia");
            }
            return host;
        }

        private static void InitializeScriptHost()
        {
            // Each public function maps to one REST verb and URL shape, sharing OpenRestRequest
            // for the JSON headers and IsRestSuccess for the status check; GetJSorRestUrl is
            // called while this string is built, so the URL it returns then is the one every later
            // request uses.
            var scriptHost = string.Concat(
                "{",
                "     Create: function (setName, entityObject, callback) {",
                "         this.AsyncRestRequest('POST', '" + CrmConnection.GetJSorRestUrl() + "/' + setName, entityObject, null, null, callback);",
                "     },",
                "     CreateSync: function (setName, entityObject) {",
                "         return this.SyncRestRequest('POST', '" + CrmConnection.GetJSorRestUrl() + "/' + setName, entityObject, null, null);",
                "     },",
                "     Retrieve: function (id, setName, properties, callback) {",
                "         this.AsyncRestRequest('GET', '" + CrmConnection.GetJSorRestUrl() + "/' + setName + '(guid\\'' + id + '\\')/' + ((properties != '') ? '?$select=' + properties : ''), null, null, null, callback);",
                "     },",
                "     RetrieveSync: function (id, setName, properties) {",
                "         return this.SyncRestRequest('GET', '" + CrmConnection.GetJSorRestUrl() + "/' + setName + '(guid\\'' + id + '\\')/' + ((properties != '') ? '?$select=' + properties : ''), null, null, null);",
                "     },",
                "     Update: function (id, setName, entityObject, callback) {",
                "         this.AsyncRestRequest('POST', '" + CrmConnection.GetJSorRestUrl() + "/' + setName + '(guid\\'' + id + '\\')', entityObject, 'MERGE', null, callback);",
                "     },",
                "     UpdateSync: function (id, setName, entityObject) {",
                "         return this.SyncRestRequest('POST', '" + CrmConnection.GetJSorRestUrl() + "/' + setName + '(guid\\'' + id + '\\')', entityObject, 'MERGE', null);",
                "     },",
                "     Delete: function (id, setName, callback) {",
                "         this.AsyncRestRequest('POST', '" + CrmConnection.GetJSorRestUrl() + "/' + setName + '(guid\\'' + id + '\\')', null, 'DELETE', null, callback);",
                "     },",
                "     DeleteSync: function (id, setName) {",
                "         return this.SyncRestRequest('POST', '" + CrmConnection.GetJSorRestUrl() + "/' + setName + '(guid\\'' + id + '\\')', null, 'DELETE', null);",
                "     },",
                "     RetrieveMultiple: function (query, callback) {",
                "         this.AsyncRestRequest('GET', '" + CrmConnection.GetJSorRestUrl() + "/' + query, null, null, null, callback);",
                "     },",
                "     RetrieveMultipleSync: function (query) {",
                "         return this.SyncRestRequest('GET', '" + CrmConnection.GetJSorRestUrl() + "/' + query, null, null, null);",
                "     },",
                "     OpenRestRequest: function (method, url, xHttpMethod, async) {",
                "         var request = new XMLHttpRequest();",
                "         request.open(method, url, async);",
                "         request.setRequestHeader('Accept', 'application/json');",
                "         request.setRequestHeader('Content-Type', 'application/json; charset=utf-8');",
                "         if (xHttpMethod) { request.setRequestHeader('X-HTTP-Method', xHttpMethod); }",
                "         return request;",
                "     },",
                "     IsRestSuccess: function (request) {",
                "         return (request.status >= 200 && request.status < 300) || request.status == 1223;", // IE reports 204 as 1223
                "     },",
                "     AsyncRestRequest: function (method, url, body, xHttpMethod, state, callback) {",
                "         var host = this;",
                "         var request = this.OpenRestRequest(method, url, xHttpMethod, true);",
                "         request.onreadystatechange = function () {",
                "             if (request.readyState == 4) { callback(request.responseText, host.IsRestSuccess(request), request.statusText); }",
                "         };",
                "         request.send(body);",
                "     },",
                "     SyncRestRequest: function (method, url, body, xHttpMethod, state) {",
                "         var request = this.OpenRestRequest(method, url, xHttpMethod, false);",
                "         try { request.send(body); }",
                "         catch (e) { return { results: '', exception: e.message, resultCode: false }; }",
                "         return { results: request.responseText, exception: request.statusText, resultCode: this.IsRestSuccess(request) };",
                "     }",
                "}");

            // Evaluating in the window's global scope makes var TelriNia a window property, which
            // is what GetHost reads back right after this call.
            string script = @"var TelriNia = " + scriptHost + @";";
            HtmlPage.Window.Eval(script);
        }

        #endregion
    }
}
