// Stand-in for the Jazz SDK's com.ibm.team.foundation.ui dialogs (shown in the host IDE): plain System.Windows.MessageBox stand-ins.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows;

namespace com.ibm.team.foundation.ui {

    /// <summary>The text of an error message: what happened, its id, what the user can do, and why.</summary>
    public class MessageDetails {
        public MessageDetails(string message, string messageId, string userAction, string explanation) {
            Message = message;
            MessageId = messageId;
            UserAction = userAction;
            Explanation = explanation;
        }

        public string Message { get; set; }
        public string MessageId { get; set; }
        public string UserAction { get; set; }
        public string Explanation { get; set; }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(MessageId)) sb.Append(MessageId).Append(": ");
            sb.Append(Message);
            if (!string.IsNullOrEmpty(Explanation)) sb.Append("\n\n").Append(Explanation);
            if (!string.IsNullOrEmpty(UserAction)) sb.Append("\n\n").Append(UserAction);
            return sb.ToString();
        }
    }

    /// <summary>Message boxes with a default answer; the parent only names the owner in the IDE.</summary>
    public static class MessageDialog {
        public const MessageBoxButton OK_Cancel = MessageBoxButton.OKCancel;
        public const MessageBoxButton Yes_No_Cancel = MessageBoxButton.YesNoCancel;

        public static MessageBoxResult YesNoCancel(DependencyObject parent, string title, string message, MessageBoxResult defaultResult) {
            return Show(title, message, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, defaultResult);
        }

        public static MessageBoxResult OkCancel(DependencyObject parent, string title, string message, MessageBoxResult defaultResult) {
            return Show(title, message, MessageBoxButton.OKCancel, MessageBoxImage.Question, defaultResult);
        }

        public static MessageBoxResult OkCancel(string title, string message, MessageBoxResult defaultResult) {
            return Show(title, message, MessageBoxButton.OKCancel, MessageBoxImage.Question, defaultResult);
        }

        public static MessageBoxResult DetailedYesNoCancel(DependencyObject parent, string title, string message, string details, MessageBoxResult defaultResult) {
            return Show(title, WithDetails(message, details), MessageBoxButton.YesNoCancel, MessageBoxImage.Question, defaultResult);
        }

        public static MessageBoxResult DetailedOkCancel(DependencyObject parent, string title, string message, string details, MessageBoxResult defaultResult) {
            return Show(title, WithDetails(message, details), MessageBoxButton.OKCancel, MessageBoxImage.Question, defaultResult);
        }

        public static void Error(DependencyObject parent, string title, MessageDetails details) {
            Show(title, details != null ? details.ToString() : string.Empty, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        internal static string WithDetails(string message, string details) {
            return string.IsNullOrEmpty(details) ? message : message + "\n\n" + details;
        }

        internal static MessageBoxResult Show(string title, string message, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult) {
            MessageBoxResult result = MessageBox.Show(message ?? string.Empty, title ?? string.Empty, buttons, image, defaultResult);
            return result == MessageBoxResult.None ? defaultResult : result;
        }

        internal static MessageBoxImage ToImage(Icon icon) {
            if (icon == null) return MessageBoxImage.None;
            if (icon == SystemIcons.Warning || icon == SystemIcons.Exclamation) return MessageBoxImage.Warning;
            if (icon == SystemIcons.Error || icon == SystemIcons.Hand) return MessageBoxImage.Error;
            if (icon == SystemIcons.Question) return MessageBoxImage.Question;
            return MessageBoxImage.Information;
        }

        /// <summary>MessageBox cannot relabel its buttons: the custom labels are listed under the message.</summary>
        internal static string WithButtonLabels(string message, MessageBoxButton buttons, string[] buttonLabels) {
            if (buttonLabels == null || buttonLabels.Length == 0) {
                return message;
            }
            string[] names;
            switch (buttons) {
                case MessageBoxButton.OKCancel: names = new string[] { "OK", "Cancel" }; break;
                case MessageBoxButton.YesNo: names = new string[] { "Yes", "No" }; break;
                case MessageBoxButton.YesNoCancel: names = new string[] { "Yes", "No", "Cancel" }; break;
                default: names = new string[] { "OK" }; break;
            }
            StringBuilder sb = new StringBuilder(message);
            sb.Append("\n");
            for (int i = 0; i < names.Length && i < buttonLabels.Length; i++) {
                sb.Append("\n").Append(names[i]).Append(": ").Append(buttonLabels[i]);
            }
            return sb.ToString();
        }
    }

    /// <summary>A dialog shown modally through WPFUtil.ShowModalDialog; Result is the user's answer.</summary>
    public abstract class ModalDialog {
        protected ModalDialog(DependencyObject parent, string title, MessageBoxResult defaultResult) {
            Title = title;
            DefaultResult = defaultResult;
            Result = defaultResult;
        }

        public string Title { get; private set; }
        public MessageBoxResult DefaultResult { get; private set; }
        public MessageBoxResult Result { get; protected set; }

        /// <summary>Shows the dialog and sets Result; true unless the dialog was canceled.</summary>
        public abstract bool? ShowDialog();
    }

    /// <summary>A message box with a given icon, buttons, default answer and optional button labels.</summary>
    public class BasicMessageDialog : ModalDialog {
        public const MessageBoxButton OK_Cancel = MessageBoxButton.OKCancel;
        public const MessageBoxButton Yes_No_Cancel = MessageBoxButton.YesNoCancel;

        public BasicMessageDialog(DependencyObject parent, string title, string message, Icon icon,
                MessageBoxButton buttons, MessageBoxResult defaultResult, string[] buttonLabels)
            : base(parent, title, defaultResult) {
            Message = message;
            Icon = icon;
            Buttons = buttons;
            ButtonLabels = buttonLabels;
        }

        public string Message { get; private set; }
        public Icon Icon { get; private set; }
        public MessageBoxButton Buttons { get; private set; }
        public string[] ButtonLabels { get; private set; }

        public override bool? ShowDialog() {
            Result = MessageDialog.Show(Title, MessageDialog.WithButtonLabels(Message, Buttons, ButtonLabels),
                Buttons, MessageDialog.ToImage(Icon), DefaultResult);
            return Result != MessageBoxResult.Cancel;
        }
    }

    /// <summary>A Yes/No/Cancel question with a list of details (shown below the message in this stand-in).</summary>
    public class YesNoCancleWithToggleDetailsDialog : ModalDialog {
        public YesNoCancleWithToggleDetailsDialog(DependencyObject parent, string title, string message, List<string> details,
                Icon icon, MessageBoxResult defaultResult, string[] buttonLabels, string showDetailsLabel, string hideDetailsLabel)
            : base(parent, title, defaultResult) {
            Message = message;
            Details = details;
            Icon = icon;
            ButtonLabels = buttonLabels;
        }

        public string Message { get; private set; }
        public List<string> Details { get; private set; }
        public Icon Icon { get; private set; }
        public string[] ButtonLabels { get; private set; }

        public override bool? ShowDialog() {
            string details = Details != null ? string.Join("\n", Details.ToArray()) : null;
            string text = MessageDialog.WithButtonLabels(MessageDialog.WithDetails(Message, details), MessageBoxButton.YesNoCancel, ButtonLabels);
            Result = MessageDialog.Show(Title, text, MessageBoxButton.YesNoCancel, MessageDialog.ToImage(Icon), DefaultResult);
            return Result != MessageBoxResult.Cancel;
        }
    }

    public static class WPFUtil {
        /// <summary>Shows the dialog modally; its Result holds the answer.</summary>
        public static bool? ShowModalDialog(ModalDialog dialog) {
            if (dialog == null) {
                throw new ArgumentNullException("dialog");
            }
            return dialog.ShowDialog();
        }
    }
}
