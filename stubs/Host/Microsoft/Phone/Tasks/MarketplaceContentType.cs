// Stands in for Microsoft.Phone.Tasks.MarketplaceContentType (Windows Phone SDK).
namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications = 1
    }
}
