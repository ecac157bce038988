/*
 * Retrieves, submits or cancels a PowerPack's registration with the licensing service, and reports
 * progress and the outcome back to the owning IRegistration. Retrieve, Submit and Unsubscribe all
 * go through Send. Send sets IsBusy, builds a Request from the action, the owner's code and the
 * organisation, and starts an asynchronous RetrieveRequest call on a new channel. Received ends
 * that call and moves to the UI thread, where it copies Status, Trial and ActionIsBuy and then
 * calls Done. Done clears IsBusy and passes the message and result to the owner. A failure in
 * starting or ending the call also reaches Done, with success false.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows;
using TelriNia.Xrm.PowerPack.Response;

namespace TelriNia.Xrm.PowerPack.Business
{
    /// <summary>
    /// 
    /// PowerPackRegistration
    /// 
    /// Retrieves, submits and cancels the registration of a PowerPack with the licensing service
    /// and reports through the PowerPack's IRegistration
    /// 
    /// </summary>
    public class PowerPackRegistration : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// The PowerPack whose code is sent, and which receives each progress message and the final
        /// response.
        /// </summary>
        private IRegistration _owner;
        private ChannelFactory<Service.IRegistration> _factory;
        private bool _isBusy = false;

        public PowerPackRegistration(IRegistration owner)
        {
            _owner = owner;
            // This name must match an endpoint in the client configuration; otherwise the
            // ChannelFactory constructor throws. Each Send creates its own channel from this one
            // factory.
            _factory = new ChannelFactory<Service.IRegistration>("BasicHttpBinding_IRegistration");
        }

        // The registration needs the CRM organisation: failing to read it is an error
        public Boolean CrmLoginRequired { get; set; }

        /// <summary>
        /// Status, Trial and ActionIsBuy change only on the UI thread, from a received response.
        /// Before the first response they hold their defaults: NotRegistered, false and false.
        /// </summary>
        public RegistrationStatus Status { get; private set; }

        public Boolean Trial { get; private set; }

        public Boolean ActionIsBuy { get; private set; }

        public Boolean IsBusy
        {
            get { return _isBusy; }
            // Raises the change on every set, even when the value is the same, so bound controls
            // always refresh.
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Custom Methods

        /// <summary>
        /// The three actions differ only in the Action string of the Request; the service decides
        /// what to do from that string.
        /// </summary>
        public void Retrieve()
        {
            Send("Retrieve");
        }

        public void Submit()
        {
            Send("Submit");
        }

        public void Unsubscribe()
        {
            Send("Unsubscribe");
        }

        /// <summary>
        /// Send
        /// 
        /// Sends the request to the licensing service's RetrieveRequest operation
        /// </summary>
        /// <param name="action"></param>
        private void Send(string action)
        {
            try
            {
                // IsBusy is set before anything that can throw, so the Done call in the catch
                // block can clear it again.
                this.IsBusy = true;
                _owner.RegistrationMessage("Contacting the licensing service...");

                // This read is inside the try block, so when CrmLoginRequired makes a failed read
                // throw, the failure ends as Done(false, message).
                OrganizationData org = ServerUtility.GetOrganizationData(CrmLoginRequired);
                Service.Request request = new Service.Request();
                request.Action = action;
                request.PowerPackCode = _owner.PowerPackCode;
                request.OrganizationId = org.Id;
                request.OrganizationName = org.Name;

                Service.IRegistration channel = _factory.CreateChannel();
                // Returns at once. The channel is captured so that the same channel ends the call
                // in Received, which may run off the UI thread.
                channel.BeginRetrieveRequest(request, result => Received(channel, result), null);
            }
            catch (Exception ex)
            {
                Done(false, ex.Message);
            }
        }

        /// <summary>
        /// Received
        /// 
        /// Takes the licensing service's response, back on the UI thread
        /// </summary>
        private void Received(Service.IRegistration channel, IAsyncResult result)
        {
            try
            {
                // Rethrows any fault or communication failure raised during the call, so it is
                // handled by the catch block below.
                Service.Response response = channel.EndRetrieveRequest(result);
                // The property changes and the owner's callbacks feed bound controls, so they are
                // moved onto the UI thread.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.Status = response.Status;
                    this.Trial = response.Trial;
                    this.ActionIsBuy = response.ActionIsBuy;
                    Done(response.Success, response.Message);
                });
            }
            catch (Exception ex)
            {
                // The prefix marks a failure to reach the service, as distinct from a message sent
                // back by the service.
                Deployment.Current.Dispatcher.BeginInvoke(() => Done(false, "The licensing service could not be reached: " + ex.Message));
            }
        }

        /// <summary>
        /// IsBusy is cleared first, then the owner gets the message, then the result.
        /// </summary>
        private void Done(Boolean success, string message)
        {
            this.IsBusy = false;
            _owner.RegistrationMessage(message);
            _owner.RegistrationResponse(success, message);
        }
        #endregion
    }
}
