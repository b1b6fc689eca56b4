// Stand-in for App Center: AppCenter.Start. Nothing is configured or sent.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}
