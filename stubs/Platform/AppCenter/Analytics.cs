// Stand-in for App Center: Analytics, named only as a service passed to AppCenter.Start.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
