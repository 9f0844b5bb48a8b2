using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.io;
using com.ibm.team.foundation.core.status;
using com.ibm.team.foundation.ui;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client;
using System.Drawing;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.core;

namespace com.ibm.team.filesystem.client.dilemma
{
    /// <summary>
    /// Contains dilemma handlers for commit operation.
    /// This does not imply that these handlers will be invoked only for COmmit. 
    /// They could be used by any command that uses commit as a composite operation including the ShareCommand.Share(.)
    /// </summary>
    public class CommitDilemma
    {
        /// <summary>
        /// Replacing this after construction does not change the line delimiter handler in
        /// Instruction, because the constructor is the only place that copies it in.
        /// </summary>
        public LineDelimiterDilemma LineDelimiterDilemma { get; set; }
        public EncodingDilemma EncodingDilemma { get; set; }

        private ParmsCommitDilemmaHandler commitDH;

        public String PredecessorContentDeletedInstruction
        {
            get
            {
                return commitDH.predecessorContentDeletedInstruction;
            }
            set
            {
                commitDH.predecessorContentDeletedInstruction = value;
            }
        }

        public CommitDilemma()
        {
            // This must exist before PredecessorContentDeletedInstruction is assigned below,
            // because that property reads and writes through commitDH.
            commitDH = new ParmsCommitDilemmaHandler();

            LineDelimiterDilemma = new LineDelimiterDilemma();
            EncodingDilemma = new EncodingDilemma();

            // By default the commit is cancelled when predecessor content was deleted.
            PredecessorContentDeletedInstruction = "cancel";

            // setup defaults via the LineDlimiter and Encoding handlers
            commitDH.lineDelimiterDilemmaHandler = LineDelimiterDilemma.Instruction;
            commitDH.encodingDilemmaHandler = EncodingDilemma.Instruction;
            commitDH.predecessorContentDeletedInstruction = PredecessorContentDeletedInstruction;
        }

        /// <remarks>
        /// To keep composite commands implemented the same regardless of whether the composite is remote or local the instructions are passed in the options
        /// </remarks>
        public ParmsCommitDilemmaHandler Instruction
        {
            get
            {
                return this.commitDH;
            }
        }

        /// <summary>
        /// Shows one full path per shareable, built by appending each relative segment to its
        /// sandbox path. An empty array still opens the dialog, with an empty details list.
        /// </summary>
        public MessageBoxResult Handle(DependencyObject parent, string title, string[] buttonLabels, ShareableDTO[] predecessorDeletedShaeables)
        {
            List<String> detailsMessage = new List<String>(predecessorDeletedShaeables.Length);
            foreach (ShareableDTO shareable in predecessorDeletedShaeables)
            {
                PathDTO pathDTO = shareable.RelativePath;
                String sandboxPath = shareable.SandboxPath;
                foreach (String segment in pathDTO.Segments)
                {
                    sandboxPath = ResilientPath.Combine(sandboxPath, segment);
                }
                detailsMessage.Add(sandboxPath);
            }

            // No is the default button, so dismissing the dialog without a choice does not select
            // Yes.
            YesNoCancleWithToggleDetailsDialog mb = new YesNoCancleWithToggleDetailsDialog(parent, 
                title, 
                FilesystemClientResources.PredecessorDeletedMessage, 
                detailsMessage, 
                SystemIcons.Question, 
                MessageBoxResult.No, 
                buttonLabels, 
                FilesystemClientResources.ShowDetailsButtonLabel, 
                FilesystemClientResources.HideDetailsButtonLabel);
            WPFUtil.ShowModalDialog(mb);

            return mb.Result;
        }
    }
}
