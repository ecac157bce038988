namespace PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages {
    using System.Runtime.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ImageType", Namespace="http://schemas.datacontract.org/2004/07/PowerEmail_WebSite.WCF")]
    public enum ImageType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnKnown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Full = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Thumbnail = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TelriNia.Services.GetSetImages.IImage")]
    public interface IImage {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImage/Retrieve", ReplyAction="http://tempuri.org/IImage/RetrieveResponse")]
        System.IAsyncResult BeginRetrieve(string subDirectory, bool includeImage, System.AsyncCallback callback, object asyncState);
        
        System.Collections.ObjectModel.ObservableCollection<PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> EndRetrieve(out string Errorlog, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImage/RetrieveItem", ReplyAction="http://tempuri.org/IImage/RetrieveItemResponse")]
        System.IAsyncResult BeginRetrieveItem(string subDirectory, string name, System.AsyncCallback callback, object asyncState);
        
        PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem EndRetrieveItem(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImage/Save", ReplyAction="http://tempuri.org/IImage/SaveResponse")]
        System.IAsyncResult BeginSave(string subDirectory, System.Collections.ObjectModel.ObservableCollection<PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="Errorlog")]
        string EndSave(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImage/Delete", ReplyAction="http://tempuri.org/IImage/DeleteResponse")]
        System.IAsyncResult BeginDelete(string subDirectory, System.Collections.ObjectModel.ObservableCollection<PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images, System.AsyncCallback callback, object asyncState);
        
        [return: System.ServiceModel.MessageParameterAttribute(Name="Errorlog")]
        string EndDelete(System.IAsyncResult result);
    }
}
