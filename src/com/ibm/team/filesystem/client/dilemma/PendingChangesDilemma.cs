namespace com.ibm.team.filesystem.client.dilemma {
    using System;
    using com.ibm.team.filesystem.client.rest.parameters;
    using System.Windows;
    using com.ibm.team.foundation.ui;

    public class PendingChangesDilemma {
        private ParmsPendingChangesDilemmaHandler pendingChangesDH;
        /// <summary>
        /// This stays null until the user chooses to continue. The constructor gives Instruction
        /// the defaults of a separate CommitDilemma, not of this field.
        /// </summary>
        private CommitDilemma commitDilemma;

        public PendingChangesDilemma() {
            pendingChangesDH = new ParmsPendingChangesDilemmaHandler();
            pendingChangesDH.pendingChangesInstruction = "cancel";
            // The default is to cancel, so nothing is committed unless a Handle method records the
            // user's consent.
            pendingChangesDH.commitDilemmaHandler = new CommitDilemma().Instruction;
        }

        public CommitDilemma CommitDilemma
        {
            get { return commitDilemma; }
            // Setting this does not update Instruction.commitDilemmaHandler. Only the Handle
            // methods link the two.
            set { this.commitDilemma = value; }
        }

        public ParmsPendingChangesDilemmaHandler Instruction {
            get { return pendingChangesDH; }
        }

        /// <summary>
        /// Handle pending changes when outofsync with pending changes, or when committing
        /// </summary>
        /// <param name="parent">parent UI element</param>
        /// <param name="title">dialog title</param>
        /// <param name="message">main dialog message</param>
        /// <param name="buttonLabels">button labels. May be <code>null</code> to use default labels.</param>
        /// <returns><code>true</code> if operation was cancelled and should exit, <code>false</code> to proceed</returns>
        public bool Handle(DependencyObject parent, String title, String message, String[] buttonLabels) {
            MessageBoxResult result;
            if (buttonLabels == null) {
                result = MessageDialog.YesNoCancel(parent, title, message, MessageBoxResult.Cancel);
            } else {
                // Cancel is the default button for custom labels too, so dismissing the dialog
                // aborts.
                BasicMessageDialog messageDialog = new BasicMessageDialog(parent, title, message, System.Drawing.SystemIcons.Warning, BasicMessageDialog.Yes_No_Cancel, MessageBoxResult.Cancel, buttonLabels);
                WPFUtil.ShowModalDialog(messageDialog);
                result = messageDialog.Result;
            }

            if (result == MessageBoxResult.Yes) {
                Instruction.pendingChangesInstruction = "continue";
                // A fresh CommitDilemma resets any earlier commit dilemma settings to their
                // defaults, and Instruction is repointed to it.
                CommitDilemma = new CommitDilemma();
                Instruction.commitDilemmaHandler = CommitDilemma.Instruction;
            } else if (result == MessageBoxResult.No) {
                // "no" is recorded without building a CommitDilemma, so the commit handler keeps
                // its earlier value.
                Instruction.pendingChangesInstruction = "no";
            } else {
                // Cancel, or closing the dialog, returns before Instruction is touched.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handle pending changes when outofsync with pending changes, or when committing
        /// </summary>
        /// <param name="parent">parent UI element</param>
        /// <param name="title">dialog title</param>
        /// <param name="message">main dialog message</param>
        /// <returns><code>true</code> if operation was cancelled and should exit, <code>false</code> to proceed</returns>
        public bool Handle(DependencyObject parent, String title, String message) {
            return Handle(parent, title, message, null);
        }

        /// <summary>
        /// Handle pending changes when outofsync with pending changes, or when committing
        /// </summary>
        /// <param name="parent">parent UI element</param>
        /// <param name="title">dialog title</param>
        /// <param name="message">main dialog message</param>
        /// <returns><code>true</code> if operation was cancelled and should exit, <code>false</code> to proceed</returns>
        public bool HandleOkCancel(DependencyObject parent, String title, String message) {
            return HandleOkCancel(parent, title, message, null);
        }

        /// <summary>
        /// Handle pending changes when outofsync with pending changes, or when committing
        /// </summary>
        /// <param name="parent">parent UI element</param>
        /// <param name="title">dialog title</param>
        /// <param name="message">main dialog message</param>
        /// <param name="buttonLabels">button labels. May be <code>null</code> to use default labels.</param>
        /// <returns><code>true</code> if operation was cancelled and should exit, <code>false</code> to proceed</returns>
        public bool HandleOkCancel(DependencyObject parent, String title, String message, String[] buttonLabels) {
            MessageBoxResult result;
            if (buttonLabels == null) {
                result = MessageDialog.OkCancel(parent, title, message, MessageBoxResult.Cancel);
            } else {
                BasicMessageDialog messageDialog = new BasicMessageDialog(parent, title, message, System.Drawing.SystemIcons.Warning, BasicMessageDialog.OK_Cancel, MessageBoxResult.Cancel, buttonLabels);
                WPFUtil.ShowModalDialog(messageDialog);
                result = messageDialog.Result;
            }

            // This variant has no "no" choice: OK means continue with default commit handling.
            if (result == MessageBoxResult.OK) {
                Instruction.pendingChangesInstruction = "continue";
                CommitDilemma = new CommitDilemma();
                Instruction.commitDilemmaHandler = CommitDilemma.Instruction;
                return false;
            }
            // Every result other than OK, including closing the dialog, counts as cancelled.
            return true;
        }
    }
}
