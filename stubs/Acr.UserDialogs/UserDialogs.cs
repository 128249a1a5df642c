// Stand-in for Acr.UserDialogs: dialogs go to the phone's screen (stubs/Phone). Every dialog is a
// Phone.Dialog the launcher prints; the person's answer (pick, text, cancel) comes back to the
// awaiting app code. Loading and progress dialogs stay listed while shown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Phone;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new PhoneUserDialogs();

#if NET
        /// <summary>The real one keeps the application to find the top activity; the phone's
        /// dialogs need nothing from it.</summary>
        public static void Init(Android.App.Application app)
        {
        }
#endif
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title, string okText);
        Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText);
        IDisposable ActionSheet(ActionSheetConfig config);
        Task<PromptResult> PromptAsync(PromptConfig config);
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IProgressDialog Progress(ProgressDialogConfig config);
        void HideLoading();
    }

    public interface IProgressDialog : IDisposable
    {
        void Hide();
    }

    class PhoneUserDialogs : IUserDialogs
    {
        const string DateFormat = "yyyy-MM-dd";
        static readonly string[] DateFormats = { DateFormat, "d/M/yyyy" };

        readonly List<ProgressDialog> shown = new List<ProgressDialog>();

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            var dialog = NewDialog("alert", title, message, okText ?? "OK");
            Dialogs.Show(dialog);
            return new Closer(dialog);
        }

        public Task AlertAsync(string message, string title, string okText)
        {
            var done = NewSource<bool>();
            var dialog = NewDialog("alert", title, message, okText ?? "OK");
            dialog.OnPick = i => done.TrySetResult(true);
            dialog.OnCancel = () => done.TrySetResult(true);
            Dialogs.Show(dialog);
            return done.Task;
        }

        public Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText)
        {
            var answer = NewSource<bool>();
            var dialog = NewDialog("confirm", title, message, okText ?? "OK", cancelText ?? "Cancelar");
            dialog.OnPick = i => answer.TrySetResult(i == 0);
            dialog.OnCancel = () => answer.TrySetResult(false);
            Dialogs.Show(dialog);
            return answer.Task;
        }

        /// <summary>Options: the added items, then the destructive button; a pick runs its action.</summary>
        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var actions = new List<Action>();
            var dialog = NewDialog("actionsheet", config.Title, null);
            foreach (var option in config.Options)
            {
                dialog.Options.Add(option.Item1);
                actions.Add(option.Item2);
            }
            if (config.Destructive != null)
            {
                dialog.Options.Add(config.Destructive.Item1);
                actions.Add(config.Destructive.Item2);
            }
            dialog.OnPick = i => OnMain(actions[i]);
            Dialogs.Show(dialog);
            return new Closer(dialog);
        }

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var answer = NewSource<PromptResult>();
            string message = config.Message;
            if (!string.IsNullOrEmpty(config.Placeholder))
            {
                message = (message == null ? "" : message + "\n") + "(" + config.Placeholder + ")";
            }
            var dialog = NewDialog("prompt", config.Title, message, config.OkText ?? "OK", config.CancelText ?? "Cancelar");
            dialog.Text = Cut(config.Text, config.MaxLength);
            dialog.OnText = text => answer.TrySetResult(new PromptResult(true, Cut(text, config.MaxLength)));
            dialog.OnPick = i => answer.TrySetResult(new PromptResult(i == 0, dialog.Text));
            dialog.OnCancel = () => answer.TrySetResult(new PromptResult(false, dialog.Text));
            Dialogs.Show(dialog);
            return answer.Task;
        }

        /// <summary>The date is typed as yyyy-MM-dd (or d/M/yyyy); OK keeps the one shown.</summary>
        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config)
        {
            var answer = NewSource<DatePromptResult>();
            DateTime selected = config.SelectedDate ?? DateTime.Today;
            var dialog = NewDialog("date", null, "aaaa-mm-dd", config.OkText ?? "OK");
            if (config.IsCancellable)
            {
                dialog.Options.Add(config.CancelText ?? "Cancelar");
            }
            dialog.Text = selected.ToString(DateFormat, CultureInfo.InvariantCulture);
            dialog.OnText = text =>
            {
                if (DateTime.TryParseExact(text.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                {
                    answer.TrySetResult(new DatePromptResult(true, date));
                }
                else
                {
                    Screen.Log("[fecha] no es una fecha: " + text);
                    Dialogs.Show(dialog);
                }
            };
            dialog.OnPick = i => answer.TrySetResult(new DatePromptResult(i == 0, selected));
            dialog.OnCancel = () => answer.TrySetResult(new DatePromptResult(false, selected));
            Dialogs.Show(dialog);
            return answer.Task;
        }

        /// <summary>The mask type is not drawn; a cancel action adds a Cancel button.</summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var progress = new ProgressDialog(this, title, onCancel == null ? null : cancelText ?? "Cancelar", onCancel);
            if (show)
            {
                progress.Show();
            }
            return progress;
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            var progress = new ProgressDialog(this, config.Title, config.OnCancel == null ? null : config.CancelText ?? "Cancelar", config.OnCancel);
            progress.Show();
            return progress;
        }

        /// <summary>Hides the loading overlay: the phone has one, so every loading dialog shown closes.</summary>
        public void HideLoading()
        {
            List<ProgressDialog> open;
            lock (shown)
            {
                open = new List<ProgressDialog>(shown);
            }
            foreach (var progress in open)
            {
                progress.Hide();
            }
        }

        static Dialog NewDialog(string kind, string title, string message, params string[] options)
        {
            var dialog = new Dialog { Kind = kind, Title = title, Message = message };
            dialog.Options.AddRange(options);
            return dialog;
        }

        static TaskCompletionSource<T> NewSource<T>() => new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        static string Cut(string text, int? maxLength)
        {
            if (text != null && maxLength.HasValue && text.Length > maxLength.Value)
            {
                return text.Substring(0, maxLength.Value);
            }
            return text;
        }

        /// <summary>Button actions run on the phone's main thread, as a tap does.</summary>
        static void OnMain(Action action)
        {
            if (action == null)
            {
                return;
            }
            if (MainLoop.IsMainThread)
            {
                action();
            }
            else
            {
                MainLoop.Post(action);
            }
        }

        class Closer : IDisposable
        {
            readonly Dialog dialog;

            public Closer(Dialog dialog)
            {
                this.dialog = dialog;
            }

            public void Dispose() => dialog.Close();
        }

        class ProgressDialog : IProgressDialog
        {
            readonly PhoneUserDialogs owner;
            readonly Dialog dialog;

            public ProgressDialog(PhoneUserDialogs owner, string title, string cancelText, Action onCancel)
            {
                this.owner = owner;
                dialog = NewDialog("loading", title, null);
                if (onCancel != null)
                {
                    dialog.Options.Add(cancelText);
                    dialog.OnPick = i => Cancel(onCancel);
                    dialog.OnCancel = () => Cancel(onCancel);
                }
            }

            public void Show()
            {
                lock (owner.shown)
                {
                    owner.shown.Add(this);
                }
                Dialogs.Show(dialog);
            }

            public void Hide()
            {
                lock (owner.shown)
                {
                    owner.shown.Remove(this);
                }
                dialog.Close();
            }

            public void Dispose() => Hide();

            void Cancel(Action onCancel)
            {
                Hide();
                OnMain(onCancel);
            }
        }
    }
}
