namespace PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages {
    using System;
    using System.Collections.ObjectModel;
    
    /// <summary>
    /// The client of the PowerEmail web site's image service (IImage). Its endpoint is in ServiceReferences.ClientConfig;
    /// the Completed events are raised on the thread that started the call, the UI thread.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ImageClient : System.ServiceModel.ClientBase<IImage> {
        
        private BeginOperationDelegate onBeginRetrieveDelegate;
        
        private EndOperationDelegate onEndRetrieveDelegate;
        
        private System.Threading.SendOrPostCallback onRetrieveCompletedDelegate;
        
        private BeginOperationDelegate onBeginSaveDelegate;
        
        private EndOperationDelegate onEndSaveDelegate;
        
        private System.Threading.SendOrPostCallback onSaveCompletedDelegate;
        
        private BeginOperationDelegate onBeginDeleteDelegate;
        
        private EndOperationDelegate onEndDeleteDelegate;
        
        private System.Threading.SendOrPostCallback onDeleteCompletedDelegate;
        
        public ImageClient() {
            this.onBeginRetrieveDelegate = new BeginOperationDelegate(this.OnBeginRetrieve);
            this.onEndRetrieveDelegate = new EndOperationDelegate(this.OnEndRetrieve);
            this.onRetrieveCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRetrieveCompleted);
            this.onBeginSaveDelegate = new BeginOperationDelegate(this.OnBeginSave);
            this.onEndSaveDelegate = new EndOperationDelegate(this.OnEndSave);
            this.onSaveCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveCompleted);
            this.onBeginDeleteDelegate = new BeginOperationDelegate(this.OnBeginDelete);
            this.onEndDeleteDelegate = new EndOperationDelegate(this.OnEndDelete);
            this.onDeleteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteCompleted);
        }
        
        public event System.EventHandler<RetrieveCompletedEventArgs> RetrieveCompleted;
        
        public event System.EventHandler<SaveCompletedEventArgs> SaveCompleted;
        
        public event System.EventHandler<DeleteCompletedEventArgs> DeleteCompleted;
        
        #region Retrieve
        
        public void RetrieveAsync(string subDirectory, bool includeImage, object userState) {
            base.InvokeAsync(this.onBeginRetrieveDelegate, new object[] {
                        subDirectory,
                        includeImage}, this.onEndRetrieveDelegate, this.onRetrieveCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginRetrieve(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRetrieve(((string)(inValues[0])), ((bool)(inValues[1])), callback, asyncState);
        }
        
        private object[] OnEndRetrieve(System.IAsyncResult result) {
            string Errorlog;
            ObservableCollection<ImageItem> images = base.Channel.EndRetrieve(out Errorlog, result);
            return new object[] {
                    Errorlog,
                    images};
        }
        
        private void OnRetrieveCompleted(object state) {
            if ((this.RetrieveCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RetrieveCompleted(this, new RetrieveCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        #endregion
        
        #region Save
        
        public void SaveAsync(string subDirectory, ObservableCollection<ImageItem> images, object userState) {
            base.InvokeAsync(this.onBeginSaveDelegate, new object[] {
                        subDirectory,
                        images}, this.onEndSaveDelegate, this.onSaveCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginSave(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSave(((string)(inValues[0])), ((ObservableCollection<ImageItem>)(inValues[1])), callback, asyncState);
        }
        
        private object[] OnEndSave(System.IAsyncResult result) {
            return new object[] {
                    base.Channel.EndSave(result)};
        }
        
        private void OnSaveCompleted(object state) {
            if ((this.SaveCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SaveCompleted(this, new SaveCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        #endregion
        
        #region Delete
        
        public void DeleteAsync(string subDirectory, ObservableCollection<ImageItem> images) {
            base.InvokeAsync(this.onBeginDeleteDelegate, new object[] {
                        subDirectory,
                        images}, this.onEndDeleteDelegate, this.onDeleteCompletedDelegate, null);
        }
        
        private System.IAsyncResult OnBeginDelete(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDelete(((string)(inValues[0])), ((ObservableCollection<ImageItem>)(inValues[1])), callback, asyncState);
        }
        
        private object[] OnEndDelete(System.IAsyncResult result) {
            return new object[] {
                    base.Channel.EndDelete(result)};
        }
        
        private void OnDeleteCompleted(object state) {
            if ((this.DeleteCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.DeleteCompleted(this, new DeleteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        #endregion
    }
}
