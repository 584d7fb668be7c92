using XLabs.Forms.Controls;
using XLabs.Serialization;

namespace DorteTia.Mobile.Application
{
    /// <summary>
    /// The hybrid web view that ExtendedWebView builds on.
    /// </summary>
    public class ExtendedHybridWebView : HybridWebView
    {
        public ExtendedHybridWebView(IJsonSerializer jsonSerializer) : base(jsonSerializer)
        {
        }
    }
}
