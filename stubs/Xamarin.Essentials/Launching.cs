// Stand-in for Xamarin.Essentials (its served build throws off a phone): Browser, Launcher and Email.
// Nothing opens here: each request is recorded for a test to read (and clear).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public static class Browser
    {
        static readonly Recorded<string> Opened = new Recorded<string>();

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Opened.Add(uri);
            return Task.CompletedTask;
        }

        /// <summary>The addresses the app asked the browser to open, in order.</summary>
        public static IReadOnlyList<string> OpenedUris => Opened.Items;

        public static void ClearForTest() => Opened.Clear();
    }

    public static class Launcher
    {
        static readonly Recorded<string> Opened = new Recorded<string>();

        public static Task OpenAsync(string uri)
        {
            Opened.Add(uri);
            return Task.CompletedTask;
        }

        /// <summary>The addresses the app asked the device to open, in order.</summary>
        public static IReadOnlyList<string> OpenedUris => Opened.Items;

        public static void ClearForTest() => Opened.Clear();
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        static readonly Recorded<EmailMessage> Composed = new Recorded<EmailMessage>();

        public static Task ComposeAsync(EmailMessage message)
        {
            Composed.Add(message);
            return Task.CompletedTask;
        }

        /// <summary>The messages the app asked the device to compose, in order.</summary>
        public static IReadOnlyList<EmailMessage> ComposedMessages => Composed.Items;

        public static void ClearForTest() => Composed.Clear();
    }

    /// <summary>What the device throws for a feature it lacks (the app catches it; never thrown here).</summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
