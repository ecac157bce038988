/*
 * Rewrites an email's HTML body so that opening it and clicking its links can be tracked through
 * pages on a configured host. Execute first runs the product check. If the check fails, it only
 * appends the reason to the subject. Otherwise it passes the body to one of two processStringTag
 * overloads, one for Create and one for Update, and writes the result back to Target's
 * description. Both overloads read trk-prefixed fnd_configsetting rows through GetDynamicsData and
 * the trackEmail row through GetTrackEmailSetting, insert a tracking image, then rewrite link
 * targets through Encapsulate or EncapsulateLead. Every helper logs through the thread-static
 * logger without checking it, so Execute must create it before any of them runs.
 */
using System;
using System.ServiceModel;
using System.Net;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata.Query;
using TelriNia.Xrm.Common;

namespace TelriNia.Xrm.PowerPack.PowerEmail
{
    /// <summary>
    /// Holds no instance fields, and each Execute call re-reads its settings from the organization,
    /// so edits to fnd_configsetting rows apply to the next message.
    /// </summary>
    public class TrackEmail : IPlugin
    {
        // one logger a thread: CRM runs the executions of one plug-in instance on several threads at once
        [ThreadStatic]
        private static PluginLogger _Logger;

        public TrackEmail()
        {
        }

        /// <summary>
        /// Works on the Target entity in place: attribute changes made here reach the saved record
        /// only when the step runs before the core operation.
        /// </summary>
        public void Execute(IServiceProvider serviceProvider)
        {
            string sBody = ""; 
            Entity emailEntity = null;
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // The service acts as the calling user, so the configuration reads and the product
            // check run with that user's privileges.
            IOrganizationService svc = serviceFactory.CreateOrganizationService(context.UserId);
            ITracingService trace = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            String org; String orgName;

            try
            {
                org = context.OrganizationId.ToString(); orgName = context.OrganizationName;

                // Uses the same fnd_configsetting entity the tracking settings come from, plus
                // fnd_log for entries. It is created first because every helper logs through
                // _Logger without a null check.
                _Logger = PluginLogger.CreateInstance(new PluginLoggerConfig()
                {
                    ConfigEntityName = "fnd_configsetting",
                    ConfigPrimaryAttributeName = "fnd_name",
                    ConfigValueAttributeName = "fnd_value",
                    LogEntityName = "fnd_log",
                    LogPrimaryAttributeName = "fnd_name",
                    LogLevelAttributeName = "fnd_level",
                    LogMessageAttributeName = "fnd_message"
                }, svc, trace);

                // Depth, message and mode are logged to show which path below a call takes; Depth
                // above one makes Update return early.
                _Logger.Info(context.Depth.ToString());
                _Logger.Info(context.MessageName.ToString());
                _Logger.Info(context.Mode.ToString());

                if (context.InputParameters.Contains("Target"))
                {
                    emailEntity = (Entity)context.InputParameters["Target"];
                    if (emailEntity != null)
                    {
                        _Logger.Info("emailEntity != null");

                        PowerPackConfig ppc = GetConfigurations(context, svc);
                        // The product check runs before the entity-type check. Whenever it fails,
                        // Target's subject gets the reason appended whatever entity fired the
                        // step, and the body is left untouched.
                        if (!ppc.Success || !ppc.Registered || ppc.Expired)
                        {
                            emailEntity["subject"] = SubjectWithMessageTrack(emailEntity, ppc, svc);
                            return;
                        }

                        // sBody starts as the incoming description or empty. The Create path
                        // rewrites it in place, while the Update overload may replace it with the
                        // pre-image body.
                        if (emailEntity.Contains("description"))
                        {
                            sBody = emailEntity.Attributes["description"].ToString();
                        }


                        if (emailEntity.LogicalName == "email")
                        {

                            _Logger.Info("Email");

                            // The message name is compared lower-cased, so Create and create both
                            // match.
                            if (context.MessageName.ToLower() == "create")
                            {
                                _Logger.Info("Create");
                                processStringTag(emailEntity, ref sBody, org, orgName, svc);
                                // Assigned even when nothing was inserted, so a create without a
                                // description gets a description attribute holding an empty
                                // string.
                                emailEntity["description"] = sBody;

                            }

                            else if (context.MessageName.ToLower() == "update")
                            {
                                _Logger.Info("Update");

                                // Updates raised from another plug-in or workflow (Depth above
                                // one) are left untouched, and so is any update that sets
                                // statuscode.
                                if (context.Depth > 1 || emailEntity.Contains("statuscode")) return;

                                // The step needs a pre-image named EmailActivityUpdateImage.
                                // Without it this lookup throws KeyNotFoundException, which the
                                // general catch logs and swallows, so the update is saved
                                // unchanged.
                                Entity preImage = context.PreEntityImages["EmailActivityUpdateImage"];
                                processStringTag(preImage, emailEntity, ref sBody, org, orgName, svc);

                                // Writes back when the overload produced a body or the update
                                // already carried one. Example: Target holds only subject and the
                                // pre-image has fnd_imctracking true; sBody then comes from the
                                // pre-image description, gains the image and rewritten links, and
                                // is added to Target here.
                                if (sBody != "" || emailEntity.Contains("description")) emailEntity["description"] = sBody;
                            }
                        }
                    }
                }


            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                //Write to CRM Trace             
                if (_Logger != null && _Logger.IsErrorEnabled)
                {
                    // Organization faults are logged with their detail and rethrown, so the
                    // message fails and the platform reports the fault.
                    _Logger.Error(ex.Detail.ToString());
                }
                throw;
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                //Write to CRM Trace             
                if (_Logger != null && _Logger.IsErrorEnabled)
                {
                    _Logger.Error(ex.Detail.ToString());
                }
                throw;
            }
            catch (Exception ex)
            {
                //Write to CRM Trace             
                if (_Logger != null && _Logger.IsErrorEnabled)
                {
                    _Logger.Error(ex.Message);

                }
                // Any other exception is logged and swallowed unless it is an
                // InvalidPluginExecutionException, such as the recipient checks raise. A swallowed
                // failure lets the message continue with Target as it stood, which on both paths
                // is before description is assigned.
                if (ex is InvalidPluginExecutionException) throw;
            }
        }

        /// <summary>
        /// Create-time rewrite of sBody. Tracking starts when fnd_imctracking is true or the
        /// configured trktoken appears in the body. The email must then have at most one To
        /// recipient of a supported type. When trktrackopens is "true" the body gains the image,
        /// rewritten links and, for some regarding types, a regarding link.
        /// </summary>
        private void processStringTag(Entity emailEntity, ref string sBody, string org, string orgName, IOrganizationService svc)
        {
            try
            {
                string sId = "";
                string prefix = "fnd_";
                bool tracking = false;
                EntityReference regardingRef = new EntityReference();

                if (emailEntity != null)
                {
                    // activityid must be present on Target or the indexer throws; it becomes the
                    // id parameter of every tracking URL.
                    sId = emailEntity.Attributes["activityid"].ToString();
                    if (emailEntity.Contains(prefix + "imctracking"))
                    {
                        tracking = (bool)emailEntity.Attributes[prefix + "imctracking"];
                    }
                    _Logger.Info(tracking.ToString());

                    EntityCollection configs = GetDynamicsData(prefix, svc);
                    _Logger.Info(configs.Entities.Count.ToString());

                    string trkPrefix = "trk";
                    string trkToken = "";
                    // The host default holds until a trktrackhost row overrides it; the page names
                    // have no setting and stay fixed.
                    string trackHost = "http://localhost:31330";
                    string trackPage = "Bananaville.aspx";
                    string trkImageText = "";
                    string trkOpens = "";
                    string trkLinks = "";
                    string clickPage = "Redirect.aspx";
                    string regardingPage = "Regarding.aspx";
                    string trkRegardingText = "";
                    string trkRegarding = "";
                    string regardingType = "regarding";
                    // Value of the trackEmail setting, URL-escaped into the dt parameter of every
                    // tracking URL; empty when no such row exists.
                    string configValue = GetTrackEmailSetting(svc);

                    // Setting names are matched lower-cased, so TrkToken matches trktoken. Each
                    // row needs both fnd_name and fnd_value or the indexer throws, and when two
                    // rows share a name the later one wins.
                    foreach (var c in configs.Entities)
                    {
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "token")
                            trkToken = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "imagetext")
                            trkImageText = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "trackopens")
                            trkOpens = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "tracklinks")
                            trkLinks = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "regardingtext")
                            trkRegardingText = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "regardingobject")
                            trkRegarding = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "trackhost")
                            trackHost = c.Attributes[prefix + "value"].ToString();
                    }

                    // Example: with token [[trk]] absent from the body and fnd_imctracking false,
                    // this returns with sBody unchanged.
                    if (!((trkToken != "" && sBody.Contains(trkToken)) || tracking))
                    {
                        return;
                    }

                    _Logger.Info("Tracking enabled");

                    // A missing To list counts as empty, so the checks below pass.
                    EntityCollection recipients = emailEntity.GetAttributeValue<EntityCollection>("to") ?? new EntityCollection();
                    // Execute rethrows InvalidPluginExecutionException, so a tracked email with
                    // two To recipients is rejected instead of being saved untracked.
                    if (recipients.Entities.Count > 1)
                        throw new InvalidPluginExecutionException("Only one recipient can be tracked.");

                    foreach (var party in recipients.Entities)
                    {
                        // Parties without a partyid are not type-checked.
                        if (party.Contains("partyid"))
                        {
                            string partyType = ((EntityReference)party.Attributes["partyid"]).LogicalName.ToLower();
                            if (partyType != "contact" && partyType != "lead" && partyType != "account" && partyType != "systemuser")
                                throw new InvalidPluginExecutionException("Tracked emails can only be sent to contacts, leads, accounts or users.");
                        }
                    }

                    // With no regarding record, regardingRef keeps its empty default, whose
                    // LogicalName is null. A regardingobjectid that is present but null makes it
                    // null, hence the null check below.
                    if (emailEntity.Contains("regardingobjectid"))
                    {
                        regardingRef = (EntityReference)emailEntity.Attributes["regardingobjectid"];
                    }

                    // The image, link rewriting and regarding link all sit inside this check. When
                    // trktrackopens is not exactly "true" (case-sensitive) or the token is empty,
                    // nothing is added even with tracking on.
                    if (trkOpens == "true" && trkToken != "" && trackHost != "" && trackPage != "")
                    {
                        // Example: trackEmail value "a b" and activity id X give ?dt=a%20b&id=X,
                        // and the regarding query appends &t=regarding.
                        string trkQuery = "?dt=" + System.Uri.EscapeDataString(configValue) + "&id=" + sId;
                        string regardingQuery = trkQuery + "&t=" + regardingType;

                        if (sBody.Contains(trkToken))
                        {
                            _Logger.Info("2.Before - Insert Image Tag");
                            // Every occurrence of the token is replaced, so a body holding it
                            // twice gets two images.
                            sBody = sBody.Replace(trkToken, "<img src=\"" + trackHost + "/" + trackPage + trkQuery + "\" alt=\"" + trkImageText + "\" />");
                        }
                        else if (tracking)
                        {
                            _Logger.Info("3.Insert Image Tag");
                            sBody = sBody + "<br /><img src=\"" + trackHost + "/" + trackPage + trkQuery + "\" alt=\"" + trkImageText + "\" />";
                        }

                        _Logger.Info(sBody);

                        if (trkLinks == "true" && clickPage != "" && trackHost != "")
                        {
                            // Links are rewritten after the image goes in, and the image uses src,
                            // not href, so it is not wrapped. The regarding link is appended
                            // afterwards, so it keeps its direct URL.
                            sBody = Encapsulate(sBody, trackHost + "/" + clickPage, org, sId, orgName, configValue, svc);
                        }

                        _Logger.Info(sBody);

                        // Added only for lead, opportunity and incident records, and only when
                        // trkregardingobject supplies the title; trkregardingtext becomes the
                        // visible link text.
                        if (regardingRef != null && (regardingRef.LogicalName == "lead" || regardingRef.LogicalName == "opportunity" || regardingRef.LogicalName == "incident"))
                        {
                            if (regardingPage != "" && trackHost != "" && trkRegarding != "")
                            {
                                sBody = sBody + "<br /><a title=\"" + trkRegarding + "\" href=\"" + trackHost + "/" + regardingPage + regardingQuery + "\">" + trkRegardingText + "</a>";
                            }
                        }
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs one RetrieveMultiple for fnd_configsetting rows whose fnd_name begins with trk,
        /// returning name and value only; an empty result leaves every setting at its default.
        /// </summary>
        private EntityCollection GetDynamicsData(String prefix, IOrganizationService service)
        {
            try
            {
                ConditionExpression nameCondition = new ConditionExpression();
                nameCondition.AttributeName = "fnd_name";
                nameCondition.Operator = ConditionOperator.BeginsWith;
                nameCondition.Values.Add("trk");

                FilterExpression FilterExpression = new FilterExpression();
                FilterExpression.AddCondition(nameCondition);

                QueryExpression QryObj = new QueryExpression("fnd_configsetting");

                QryObj.ColumnSet.AddColumns(new string[] { "fnd_name", "fnd_value" });
                QryObj.Criteria = FilterExpression;

                return service.RetrieveMultiple(QryObj);
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private string Encapsulate(string strBody, string clickUrl, string org, string activityId, string orgName, string configValue, IOrganizationService svc)
        {
            try
            {
                int iPos = 0;
                // Loops while an href= exists at or after iPos, and each pass moves iPos to the
                // next match after it, so a rewritten match is not visited again. Searches start
                // at iPos + 1, so an href= at the body's very first character is never visited.
                while (strBody.ToLower().IndexOf("href=", iPos) >= iPos) //once an instance found.
                {
                    iPos = strBody.ToLower().IndexOf("href=", iPos + 1);
                    if (iPos < 0) break;

                    // The character right after href= sets the delimiter, and the URL runs up to
                    // the next matching quote.
                    string quote = strBody.Substring(iPos + 5, 1);

                    if (quote == "\"" || quote == "'")
                    {
                        _Logger.Info(quote);

                        // A missing closing quote leaves posEnd at -1, so the Substring length
                        // goes negative and throws. Execute then swallows the error and the
                        // description stays as it was.
                        int posEnd = strBody.IndexOf(quote, iPos + 6);

                        _Logger.Info((iPos + 6).ToString() + "," + (posEnd - iPos - 6).ToString());
                        // The attribute text is HTML-decoded first, so &amp; in the original link
                        // becomes & before it goes into the url parameter.
                        string url = System.Net.WebUtility.HtmlDecode(strBody.Substring(iPos + 6, posEnd - iPos - 6));
                        _Logger.Info("body:" + url);

                        // mailto links, matched case-insensitively, are left as they are.
                        if (!url.ToLower().Contains("mailto:"))
                        {
                            string newBody = strBody.Remove(iPos + 6, posEnd - iPos - 6);

                            string strLink = System.Uri.EscapeDataString(configValue);
                            _Logger.Info("encode:" + System.Uri.EscapeDataString(url));
                            // HtmlEncode turns the & separators into &amp; for use inside the HTML
                            // attribute.
                            string link = System.Net.WebUtility.HtmlEncode(clickUrl + "?dt=" + strLink + "&id=" + activityId + "&url=" + UrlHelper.Encode(url));
                            _Logger.Info("link:" + link);
                            // The new URL is written at the same offset, so iPos still points at
                            // this href= for the next search.
                            newBody = newBody.Insert(iPos + 6, link);
                            strBody = newBody;
                        }
                    }
                }

                return strBody;

            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Update-time variant of Encapsulate for bodies that may already hold links rewritten on
        /// Create. URLs starting with clickUrl (case-sensitive, after HTML decoding) and those
        /// containing this.href are kept, so a second run leaves each link wrapped once.
        /// </summary>
        private string EncapsulateLead(string strBody, string clickUrl, string org, string activityId, string orgName, string configValue, IOrganizationService svc)
        {
            try
            {
                int iPos = 0;
                while (strBody.ToLower().IndexOf("href=", iPos) >= iPos) //once an instance found.
                {
                    iPos = strBody.ToLower().IndexOf("href=", iPos + 1);
                    if (iPos < 0) break;

                    string quote = strBody.Substring(iPos + 5, 1);

                    if (quote == "\"" || quote == "'")
                    {
                        _Logger.Info(quote);

                        int posEnd = strBody.IndexOf(quote, iPos + 6);

                        _Logger.Info((iPos + 6).ToString() + "," + (posEnd - iPos - 6).ToString());
                        string url = System.Net.WebUtility.HtmlDecode(strBody.Substring(iPos + 6, posEnd - iPos - 6));
                        _Logger.Info("body:" + url);
                        if (!url.Contains("this.href") && !url.StartsWith(clickUrl))
                        {
                            if (!url.ToLower().Contains("mailto:"))
                            {
                                string newBody = strBody.Remove(iPos + 6, posEnd - iPos - 6);

                                string strLink = System.Uri.EscapeDataString(configValue);
                                _Logger.Info("encode:" + System.Uri.EscapeDataString(url));
                                string link = System.Net.WebUtility.HtmlEncode(clickUrl + "?dt=" + strLink + "&id=" + activityId + "&url=" + UrlHelper.Encode(url));
                                _Logger.Info("link:" + link);
                                newBody = newBody.Insert(iPos + 6, link);
                                strBody = newBody;
                            }
                        }
                    }
                }

                return strBody;

            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds a PowerPackLoader over the trackEmail row of fnd_configsetting and returns its
        /// result; Execute reads Success, Registered and Expired from it.
        /// </summary>
        private PowerPackConfig GetConfigurations(IPluginExecutionContext context, IOrganizationService svc)
        {
            var configEntity = new ConfigurationEntity
            {
                EntityName = "fnd_configsetting",
                PrimaryKey = "fnd_configsettingid",
                POName = "fnd_name",
                PONameValue = "trackEmail",
                POValue = "fnd_value"
            };

            var powerPackLoader = new PowerPackLoader("PRODUCT_KEY_PLACEHOLDER", configEntity, context, svc);
            return powerPackLoader.Load();
        }

        /// <summary>
        /// Returns the subject followed by the reason for the failed check, testing Success,
        /// Registered, then Expired, plus any exception message. Example: subject Hi, Success and
        /// Registered true, Expired true, no exception gives Hi, a newline, then The license has
        /// expired. A missing subject gives a result starting with the newline, and a null entity
        /// gives an empty string.
        /// </summary>
        private string SubjectWithMessageTrack(Entity emailEntity, PowerPackConfig configResults, IOrganizationService svc)
        {
            string message = "";
            if (emailEntity != null)
            {
                if (emailEntity.Contains("subject"))
                {
                    message = emailEntity.Attributes["subject"].ToString();
                }

                if (!configResults.Success)
                {
                    if (configResults.Exception != null)
                    {
                        message = message + Environment.NewLine + configResults.Message + Environment.NewLine + configResults.Exception.Message;
                    }
                    else
                    {
                        message = message + Environment.NewLine + configResults.Message;
                    }
                }
                else if (!configResults.Registered)
                {
                    String NotRegisteredErrMsg = "The server has not registered yet. You have to contact support team (TelriNia).";
                    if (configResults.Exception != null)
                    {
                        message = message + Environment.NewLine + NotRegisteredErrMsg + Environment.NewLine + configResults.Exception.Message;
                    }
                    else
                    {
                        message = message + Environment.NewLine + NotRegisteredErrMsg;
                    }
                }
                else if (configResults.Expired)
                {
                    if (configResults.Exception != null)
                    {
                        message = message + Environment.NewLine + "The license has expired." + Environment.NewLine + configResults.Exception.Message;
                    }
                    else
                    {
                        message = message + Environment.NewLine + "The license has expired.";
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Returns fnd_value of the first trackEmail row whose name matches ignoring case, or an
        /// empty string when there is none.
        /// </summary>
        private string GetTrackEmailSetting(IOrganizationService svc)
        {
            try
            {
                ConditionExpression conNameCondition = new ConditionExpression();
                conNameCondition.AttributeName = "fnd_name";
                conNameCondition.Operator = ConditionOperator.Equal;
                conNameCondition.Values.Add("trackEmail");

                FilterExpression FilterExpression = new FilterExpression();
                FilterExpression.AddCondition(conNameCondition);

                QueryExpression QryObj = new QueryExpression("fnd_configsetting");

                QryObj.ColumnSet.AddColumns(new string[] { "fnd_name", "fnd_value" });
                // Added as a nested filter under Criteria's default And filter, which selects the
                // same rows as setting Criteria directly.
                QryObj.Criteria.AddFilter(FilterExpression);

                EntityCollection entityResults = svc.RetrieveMultiple(QryObj);

                foreach (Entity entity in entityResults.Entities)
                {
                    // The name is checked again here ignoring case; a matching row without
                    // fnd_value makes the indexer throw.
                    if (entity.Contains("fnd_name"))



                        if (entity.Attributes["fnd_name"].ToString().ToLower() == "trackEmail".ToLower())
                        {
                            return entity.Attributes["fnd_value"].ToString();
                        }



                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            return "";
        }

        /// <summary>
        /// Update-time rewrite. postImage is the Update Target, which carries only changed
        /// attributes, so the flag and the body fall back to the pre-image. Unlike Create, only
        /// fnd_imctracking starts tracking, and there are no recipient checks and no regarding
        /// link. The image is skipped when the configured alt text already follows a src= in the
        /// body.
        /// </summary>
        private void processStringTag(Entity preImage, Entity postImage, ref string sBody, string org, string orgName, IOrganizationService svc)
        {
            try
            {
                string sId = "";
                string prefix = "fnd_";
                bool tracking = false;

                if (postImage != null)
                {
                    // activityid must be present on Target or the indexer throws.
                    sId = postImage.Attributes["activityid"].ToString();
                    if (postImage.Contains(prefix + "imctracking"))
                    {
                        tracking = (bool)postImage.Attributes[prefix + "imctracking"];
                    }
                    else if (preImage.Contains(prefix + "imctracking"))
                    {
                        tracking = (bool)preImage.Attributes[prefix + "imctracking"];
                    }
                    _Logger.Info(tracking.ToString());

                    EntityCollection configs = GetDynamicsData(prefix, svc);
                    _Logger.Info(configs.Entities.Count.ToString());

                    string trkPrefix = "trk";
                    string trkToken = "";
                    string trackHost = "http://localhost:31330";
                    string trackPage = "Bananaville.aspx";
                    string trkImageText = "";
                    string trkOpens = "";
                    string trkLinks = "";
                    string clickPage = "Redirect.aspx";
                    string configValue = GetTrackEmailSetting(svc);

                    foreach (var c in configs.Entities)
                    {
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "token")
                            trkToken = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "imagetext")
                            trkImageText = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "trackopens")
                            trkOpens = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "tracklinks")
                            trkLinks = c.Attributes[prefix + "value"].ToString();
                        if (c.Attributes[prefix + "name"].ToString().ToLower() == trkPrefix + "trackhost")
                            trackHost = c.Attributes[prefix + "value"].ToString();
                    }

                    if (!tracking)
                    {
                        return;
                    }

                    _Logger.Info("Tracking enabled");

                    // sBody is replaced here, so the value Execute read from Target only matters
                    // when tracking is off.
                    if (postImage.Contains("description"))
                    {
                        sBody = postImage.Attributes["description"].ToString();
                    }
                    else if (preImage.Contains("description"))
                    {
                        sBody = preImage.Attributes["description"].ToString();
                    }

                    if (trkOpens == "true" && trkToken != "" && trackHost != "" && trackPage != "")
                    {
                        string trkQuery = "?dt=" + System.Uri.EscapeDataString(configValue) + "&id=" + sId;

                        // Keeps Update from adding a second image to a body that got one on
                        // Create. With an empty trkimagetext, any src= makes IsContained true, so
                        // no image is added.
                        if (!IsContained(sBody, trkImageText))
                        {
                            if (sBody.Contains(trkToken))
                            {
                                _Logger.Info("2.Before - Insert Image Tag");
                                sBody = sBody.Replace(trkToken, "<img src=\"" + trackHost + "/" + trackPage + trkQuery + "\" alt=\"" + trkImageText + "\" />");
                            }
                            else if (tracking)
                            {
                                _Logger.Info("3.Insert Image Tag");
                                sBody = sBody + "<br /><img src=\"" + trackHost + "/" + trackPage + trkQuery + "\" alt=\"" + trkImageText + "\" />";
                            }

                            _Logger.Info(sBody);
                        }

                        if (trkLinks == "true" && clickPage != "" && trackHost != "")
                        {
                            // EncapsulateLead keeps links already pointing at the click page from
                            // being wrapped twice.
                            sBody = EncapsulateLead(sBody, trackHost + "/" + clickPage, org, sId, orgName, configValue, svc);
                        }

                        _Logger.Info(sBody);
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when text occurs anywhere after the first src= found from position 1,
        /// matched case-sensitively. Example: a body ending in img src="h/p?id=X" alt="Open" with
        /// text Open returns true, and a body with no src= returns false. Later matches test only a
        /// tail of that first substring, so they cannot change the result.
        /// </summary>
        private bool IsContained(string strBody, String text)
        {
            try
            {
                int iPos = 0;
                while (strBody.ToLower().IndexOf("src=", iPos) >= iPos) //once an instance found.
                {
                    iPos = strBody.ToLower().IndexOf("src=", iPos + 1);
                    if (iPos < 0) break;

                    String subStr = strBody.Substring(iPos + 4);

                    if (subStr.Contains(text))
                    {
                        return true;
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return false;
        }
    }
}
