// Stand-in for Acr.UserDialogs: the dialog configurations the app builds (only the members it sets).
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    /// <summary>The mask drawn over the page under a loading dialog (not drawn by the text screen).</summary>
    public enum MaskType
    {
        Black,
        Clear
    }

    /// <summary>The keyboard a prompt opens with (a typed line here, whatever the type).</summary>
    public enum InputType
    {
        Url
    }

    public class ActionSheetConfig
    {
        internal string Title { get; private set; }
        internal List<Tuple<string, Action>> Options { get; } = new List<Tuple<string, Action>>();
        internal Tuple<string, Action> Destructive { get; private set; }

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig SetDestructive(string text, Action action = null)
        {
            Destructive = Tuple.Create(text, action);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action)
        {
            Options.Add(Tuple.Create(text, action));
            return this;
        }
    }

    public class ProgressDialogConfig
    {
        internal string Title { get; private set; }
        internal bool IsDeterministic { get; private set; }
        internal MaskType MaskType { get; private set; }
        internal string CancelText { get; private set; }
        internal Action OnCancel { get; private set; }

        public ProgressDialogConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        /// <summary>False: a spinner; true: a percentage (the app only uses spinners).</summary>
        public ProgressDialogConfig SetIsDeterministic(bool isDeterministic)
        {
            IsDeterministic = isDeterministic;
            return this;
        }

        public ProgressDialogConfig SetMaskType(MaskType maskType)
        {
            MaskType = maskType;
            return this;
        }

        /// <summary>Adds a Cancel button; picking it closes the dialog and runs <paramref name="onCancel"/>.</summary>
        public ProgressDialogConfig SetCancel(string cancelText, Action onCancel)
        {
            CancelText = cancelText;
            OnCancel = onCancel;
            return this;
        }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        /// <summary>The typed answer is cut to this length, as the phone's text box stops there.</summary>
        public int? MaxLength { get; set; }
        public InputType InputType { get; set; }
        /// <summary>The text the box starts with.</summary>
        public string Text { get; set; }

        public PromptConfig SetPlaceholder(string placeholder)
        {
            Placeholder = placeholder;
            return this;
        }
    }

    public class PromptResult
    {
        internal PromptResult(bool ok, string value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; }
        public string Text => Value;
        public string Value { get; }
    }

    public class DatePromptConfig
    {
        public DateTime? SelectedDate { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        /// <summary>Whether the picker shows its Cancel button.</summary>
        public bool IsCancellable { get; set; }
    }

    public class DatePromptResult
    {
        internal DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }
        public DateTime SelectedDate { get; }
    }
}
