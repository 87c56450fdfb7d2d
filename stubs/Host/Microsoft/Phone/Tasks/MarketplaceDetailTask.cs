// Stands in for Microsoft.Phone.Tasks.MarketplaceDetailTask (Windows Phone SDK, used by the Android port
// to open the store page). This host has no store: Show prints the address the device would open.
using System;

namespace Microsoft.Phone.Tasks
{
    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Console.WriteLine("market://details?id=" + ContentIdentifier);
        }
    }
}
