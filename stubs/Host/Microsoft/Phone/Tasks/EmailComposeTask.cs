// Stands in for Microsoft.Phone.Tasks.EmailComposeTask (Windows Phone SDK): opens a new mail.
// This host has no mail app: Show prints the mailto address the device would open.
using System;

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            Console.WriteLine("mailto:" + To + "?subject=" + Uri.EscapeDataString(Subject) + "&body=" + Uri.EscapeDataString(Body));
        }
    }
}
