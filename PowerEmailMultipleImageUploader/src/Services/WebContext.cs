/*
 * Subclasses WebContextBase so that Current returns the shared base-class instance cast to
 * WebContext; the cast throws if that instance is of another type.
 */
using System.ServiceModel.DomainServices.Client.ApplicationServices;

namespace PowerEmailMultipleImageUploader
{
    public sealed class WebContext : WebContextBase
    {
        public WebContext()
            : base()
        {
        }

        public static new WebContext Current
        {
            get
            {
                return ((WebContext)(WebContextBase.Current));
            }
        }
    }
}
