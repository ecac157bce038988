using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using ImageTools;
using ImageTools.Filtering;
using ImageTools.IO.Bmp;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Png;


namespace PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages
{
    /// <summary>
    /// Name and Namespace must match the service's data contract, or messages will not map onto
    /// this type.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name = "ImageItem", Namespace = "http://schemas.datacontract.org/2004/07/PowerEmail_WebSite.WCF")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ImageItem : INotifyPropertyChanged
    {
        private string ImageField;

        private string NameField;

        private ImageType TypeField;

        /// <summary>
        /// With no explicit Name, the serialized member name is the property name, so renaming
        /// Image, Name or Type changes the wire format.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Image
        {
            get
            {
                return this.ImageField;
            }
            set
            {
                // This is a reference comparison. An equal but distinct string instance still
                // counts as a change and raises PropertyChanged, while the same instance or
                // null-to-null does not.
                if ((object.ReferenceEquals(this.ImageField, value) != true))
                {
                    this.ImageField = value;
                    this.RaisePropertyChanged("Image");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NameField, value) != true))
                {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ImageType Type
        {
            get
            {
                return this.TypeField;
            }
            set
            {
                // Compared with Equals rather than by reference, unlike the string properties.
                // PropertyChanged is raised only when Equals reports a difference.
                if ((this.TypeField.Equals(value) != true))
                {
                    this.TypeField = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }

        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedField;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free subscribe: build the combined delegate from a snapshot and publish it
                // only if the field still holds that snapshot. Otherwise another thread changed it
                // in between, so retry from the value CompareExchange returned. Handlers added
                // concurrently are not lost.
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                do
                {
                    propertyChanged2 = propertyChanged;
                    System.ComponentModel.PropertyChangedEventHandler value2 = (System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Combine(propertyChanged2, value);
                    propertyChanged = global::System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref this.PropertyChangedField, value2, propertyChanged2);
                }
                while ((object)propertyChanged != (object)propertyChanged2);
            }
            remove
            {
                // Same retry loop as add. Delegate.Remove drops the last matching occurrence, and
                // an absent handler leaves the list unchanged. Removing the only handler sets the
                // field to null.
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler propertyChanged2;
                do
                {
                    propertyChanged2 = propertyChanged;
                    System.ComponentModel.PropertyChangedEventHandler value2 = (System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Remove(propertyChanged2, value);
                    propertyChanged = global::System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref this.PropertyChangedField, value2, propertyChanged2);
                }
                while ((object)propertyChanged != (object)propertyChanged2);
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property that had its value changed.
        /// </param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // Read the field once into a local so a concurrent removal cannot null it between the
            // check and the call.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedField;
            if ((propertyChanged != null))
            {
                // Handlers run synchronously on the setter's thread. An exception from one handler
                // skips the rest and propagates out of the property setter.
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    #region events
    /// <summary>
    /// Provides data for the Retrieve event.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RetrieveCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Results are positional. Index 0 is read as the Errorlog string and index 1 as the image
        /// collection, so whoever fills the array must keep that order.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Initializes a new instance of the <see cref="RetrieveCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="results">Results of the asynchronous operation.</param>
        /// <param name="exception">Exception that occurred calling this operation, if any.</param>
        /// <param name="cancelled">True if the async operation was cancelled.</param>
        /// <param name="userState">User state object.</param>
        public RetrieveCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Gets the Errorlog.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if an error occurred during the asynchronous request operation.</exception>
        public string Errorlog
        {
            get
            {
                // Throws if the call was cancelled or failed (a failure comes wrapped in
                // TargetInvocationException), so the array is read only after a successful call.
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }

        /// <summary>
        /// Gets the Result.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if an error occurred during the asynchronous request operation.</exception>
        public global::System.Collections.ObjectModel.ObservableCollection<ImageItem> Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // The cast fails if index 1 holds anything other than an ObservableCollection of
                // ImageItem; a null entry is returned as null.
                return ((global::System.Collections.ObjectModel.ObservableCollection<ImageItem>)(this.results[1]));
            }
        }
    }

    /// <summary>
    /// Provides data for the RetrieveItem event.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RetrieveItemCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Single-result variant: index 0 holds the returned item.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Initializes a new instance of the <see cref="RetrieveItemCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="results">Results of the asynchronous operation.</param>
        /// <param name="exception">Exception that occurred calling this operation, if any.</param>
        /// <param name="cancelled">True if the async operation was cancelled.</param>
        /// <param name="userState">User state object.</param>
        public RetrieveItemCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Gets the Result.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if an error occurred during the asynchronous request operation.</exception>
        public ImageItem Result
        {
            get
            {
                // Same guard as Retrieve: a failed or cancelled call throws here instead of
                // returning a value.
                this.RaiseExceptionIfNecessary();
                return ((ImageItem)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Provides data for the Save event.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SaveCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Index 0 holds the string the Save call returned.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="results">Results of the asynchronous operation.</param>
        /// <param name="exception">Exception that occurred calling this operation, if any.</param>
        /// <param name="cancelled">True if the async operation was cancelled.</param>
        /// <param name="userState">User state object.</param>
        public SaveCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Gets the Result.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if an error occurred during the asynchronous request operation.</exception>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Provides data for the Delete event.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DeleteCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Index 0 holds the string the Delete call returned.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="results">Results of the asynchronous operation.</param>
        /// <param name="exception">Exception that occurred calling this operation, if any.</param>
        /// <param name="cancelled">True if the async operation was cancelled.</param>
        /// <param name="userState">User state object.</param>
        public DeleteCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Gets the Result.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if an error occurred during the asynchronous request operation.</exception>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    #endregion

}
