using System;
using System.Collections.ObjectModel;
using PowerEmailMultipleImageUploader.TelriNia.Services.GetSetImages;

namespace PowerEmailMultipleImageUploader.Controls
{
    /// <summary>
    /// The action clicked on the MultipleImageControl and the images it applies to.
    /// </summary>
    public class ActionEventArgs : EventArgs
    {
        public ActionEventArgs()
        {
            // Created here so handlers never get a null Images list, even for Cancel or Select,
            // which add no images.
            this.Images = new ObservableCollection<ImageItem>();
        }

        public ClickAction Action { get; set; }

        public ObservableCollection<ImageItem> Images { get; private set; }
    }
}
