// Stand-in for the phone's dialog windows: the dialogs library's alerts, confirms and loading overlay,
// and the forms toolkit's page alerts. A dialog stays on screen until the person
// answers it with "ok" or "cancel"; the newest dialog is on top.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms.Internals;

namespace SaisieFrais.Host
{
    public sealed class Dialog
    {
        public string Kind, Title, Message;
        public string[] Buttons;
        public bool HasCancel;
        /// <summary>Called with the answer: ok = true, cancel = false.</summary>
        internal Action<bool> Answer;

        public override string ToString() =>
            $"{Kind} \"{Title}\": {Message} {string.Join(" ", Buttons.Select(b => "[" + b + "]"))}";
    }

    /// <summary>
    /// Unlike the dialogs library, which draws on the phone's screen, each dialog here is only kept
    /// in a list and reported; its task completes only when an ok or cancel command calls Answer,
    /// which always answers the newest dialog.
    /// </summary>
    sealed class HostDialogs : IUserDialogs
    {
        readonly List<Dialog> open = new();
        readonly Action<string, Dialog> report;
        public string Loading { get; private set; }

        public HostDialogs(Action<string, Dialog> report) => this.report = report;

        public Dialog Top { get { lock (open) return open.LastOrDefault(); } }

        public void Show(Dialog d)
        {
            lock (open) open.Add(d);
            report(d.Kind + " shown: " + d, d);
        }

        /// <summary>Answers the top dialog; returns an error text or null.</summary>
        public string Answer(bool ok)
        {
            Dialog d = Top;
            if (d == null) return "no dialog is waiting for an answer";
            if (!ok && !d.HasCancel) return "this dialog has no cancel button (answer: ok)";
            lock (open) open.Remove(d);
            report(d.Kind + " answered " + (ok ? "ok" : "cancel"), null);
            d.Answer(ok);
            return null;
        }

        Task<bool> Ask(string kind, string message, string title, string okText, string cancelText)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var buttons = cancelText == null ? new[] { okText } : new[] { okText, cancelText };
            Show(new Dialog { Kind = kind, Title = title, Message = message, Buttons = buttons, HasCancel = cancelText != null, Answer = ok => tcs.TrySetResult(ok) });
            return tcs.Task;
        }

        public void Alert(string message, string title = null, string okText = null) => Ask("alert", message, title, okText ?? "OK", null);
        public Task AlertAsync(string message, string title = null, string okText = null) => Ask("alert", message, title, okText ?? "OK", null);
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null) =>
            Ask("confirm", message, title, okText ?? "OK", cancelText ?? "Cancel");
        public Task<bool> ConfirmAsync(ConfirmConfig config) =>
            Ask("confirm", config.Message, config.Title, config.OkText ?? "OK", config.CancelText ?? "Cancel");

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            Loading = title ?? "Loading";
            report("loading on: " + Loading, null);
        }

        public void HideLoading()
        {
            if (Loading == null) return;
            Loading = null;
            report("loading off", null);
        }

        /// <summary>Page.DisplayAlert, as the platform receives it.</summary>
        public void PageAlert(AlertArguments a) => Show(new Dialog
        {
            Kind = "page alert", Title = a.Title, Message = a.Message,
            Buttons = a.Accept == null ? new[] { a.Cancel } : new[] { a.Accept, a.Cancel },
            HasCancel = a.Accept != null, Answer = a.SetResult,
        });
    }
}
