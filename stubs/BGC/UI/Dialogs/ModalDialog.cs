// Toolkit replacement (BGC.UI.Dialogs): a modal dialog. It keeps the open dialog, its title, text
// and buttons, until it is answered; the answer goes to the callback.
using System;

namespace BGC.UI.Dialogs
{
    public static class ModalDialog
    {
        /// <summary>
        /// SERROR reports an error with an OK button, WARN asks a yes or no question.
        /// </summary>
        public enum Mode { SERROR, WARN }

        public enum Response { OK, YES, NO }

        private static Action<Response> callback;

        public static string Title { get; private set; }
        public static string Text { get; private set; }
        public static string[] Buttons { get; private set; }

        public static bool IsOpen => Buttons != null;

        public static void ShowSimpleModal(Mode mode, string title, string text, Action<Response> onResponse = null) =>
            Show(title, text, mode == Mode.WARN ? new[] { "Yes", "No" } : new[] { "OK" }, onResponse);

        /// <summary>
        /// A dialog with up to three buttons of its own; an empty label shows no button, and the
        /// first answers OK.
        /// </summary>
        public static void ShowCustomSimpleModal(string title, string text, string buttonA, string buttonB, string buttonC, Action<Response> onResponse) =>
            Show(title, text, Array.FindAll(new[] { buttonA, buttonB, buttonC }, b => b != ""), onResponse);

        /// <summary>
        /// Closes the dialog with the answer.
        /// </summary>
        public static void Answer(Response response)
        {
            Action<Response> answered = callback;
            Buttons = null;
            callback = null;
            answered?.Invoke(response);
        }

        private static void Show(string title, string text, string[] buttons, Action<Response> onResponse)
        {
            Title = title;
            Text = text;
            Buttons = buttons;
            callback = onResponse;
        }
    }
}
