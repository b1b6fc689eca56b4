// Stand-in for App Center: Crashes.TrackError writes the error to standard error; nothing is sent.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Properties and attachments are ignored here.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            Console.Error.WriteLine("TrackError: " + exception);
        }
    }

    public class ErrorAttachmentLog
    {
    }
}
