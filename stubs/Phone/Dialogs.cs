// Stand-in of the phone's dialogs and pickers: every stand-in that asks the person something (an
// alert, an action sheet, a prompt, a date, a file from the gallery or camera) opens a Dialog here;
// the launcher prints the open ones and answers the newest with the person's "pick", "text",
// "file" or "cancel".
using System;
using System.Collections.Generic;

namespace Phone
{
    public class Dialog
    {
        /// <summary>alert, confirm, actionsheet, prompt, date, file, loading or toast.</summary>
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>Buttons or options, answered by their 1-based number.</summary>
        public List<string> Options { get; } = new List<string>();
        /// <summary>Current text of a prompt or date dialog.</summary>
        public string Text { get; set; }
        public Action<int> OnPick { get; set; }
        public Action<string> OnText { get; set; }
        public Action OnCancel { get; set; }
        public bool IsOpen => Dialogs.Open.Contains(this);

        public void Close() => Dialogs.Close(this);

        /// <summary>Answers with option <paramref name="index"/> (0-based) and closes.</summary>
        public void Pick(int index)
        {
            Close();
            OnPick?.Invoke(index);
        }

        public void Answer(string text)
        {
            Close();
            OnText?.Invoke(text);
        }

        public void Cancel()
        {
            Close();
            OnCancel?.Invoke();
        }
    }

    public static class Dialogs
    {
        static readonly List<Dialog> open = new List<Dialog>();

        public static List<Dialog> Open { get { lock (open) return new List<Dialog>(open); } }

        public static event Action Changed;

        public static Dialog Show(Dialog dialog)
        {
            lock (open) open.Add(dialog);
            Changed?.Invoke();
            return dialog;
        }

        public static void Close(Dialog dialog)
        {
            bool removed;
            lock (open) removed = open.Remove(dialog);
            if (removed) Changed?.Invoke();
        }

        /// <summary>
        /// The dialog the person answers: the newest one that asks something (a loading dialog
        /// only when it has a button, its Cancel).
        /// </summary>
        public static Dialog Top
        {
            get
            {
                lock (open)
                    for (int i = open.Count - 1; i >= 0; i--)
                        if (open[i].Kind != "loading" || open[i].Options.Count > 0) return open[i];
                return null;
            }
        }

        /// <summary>True while a dialog waits for the person's answer (loading dialogs do not).</summary>
        public static bool Waiting
        {
            get { lock (open) return open.Exists(d => d.Kind != "loading"); }
        }
    }
}
