// Stand-in for Acr.UserDialogs (not served here): alerts, confirms and toasts of a headless device.
// Each dialog is recorded in HeadlessUserDialogs.Shown; an alert is acknowledged at once, a confirm
// gets ConfirmAnswer (default false: the user cancels), a toast just shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        /// <summary>The device's dialogs; a <see cref="HeadlessUserDialogs"/> unless a test sets another.</summary>
        public static IUserDialogs Instance { get; set; } = new HeadlessUserDialogs();
    }

    public enum DialogKind
    {
        Alert,
        Confirm,
        Toast
    }

    /// <summary>One dialog as the user saw it, and the answer it got (Confirm only).</summary>
    public sealed class ShownDialog
    {
        public DialogKind Kind { get; internal set; }
        public string Message { get; internal set; }
        public string Title { get; internal set; }
        public string OkText { get; internal set; }
        public string CancelText { get; internal set; }
        public TimeSpan? Duration { get; internal set; }
        public bool? Answer { get; internal set; }

        public override string ToString() => $"{Kind}: {Message}";
    }

    public class HeadlessUserDialogs : IUserDialogs
    {
        readonly List<ShownDialog> _shown = new List<ShownDialog>();

        /// <summary>What the user answers to every confirm; false (cancel) unless a test says otherwise.</summary>
        public bool ConfirmAnswer { get; set; }

        /// <summary>Every dialog shown so far, oldest first (a copy).</summary>
        public IReadOnlyList<ShownDialog> Shown
        {
            get { lock (_shown) return _shown.ToList(); }
        }

        /// <summary>The messages of every dialog shown so far, oldest first.</summary>
        public IReadOnlyList<string> Messages => Shown.Select(d => d.Message).ToList();

        public void Clear()
        {
            lock (_shown) _shown.Clear();
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Record(new ShownDialog { Kind = DialogKind.Alert, Message = message, Title = title, OkText = okText });
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var answer = ConfirmAnswer;
            Record(new ShownDialog { Kind = DialogKind.Confirm, Message = message, Title = title, OkText = okText, CancelText = cancelText, Answer = answer });
            return Task.FromResult(answer);
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Record(new ShownDialog { Kind = DialogKind.Toast, Message = title, Duration = dismissTimer });
            return new Dismissal();
        }

        void Record(ShownDialog dialog)
        {
            lock (_shown) _shown.Add(dialog);
        }

        sealed class Dismissal : IDisposable
        {
            public void Dispose() { }
        }
    }
}
