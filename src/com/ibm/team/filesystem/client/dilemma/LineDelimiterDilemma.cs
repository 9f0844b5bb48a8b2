/*
 * Asks the user how to handle files whose line delimiters were reported as failures, and records
 * the answer in a handler parameter object for the operation to send. By default the general
 * instruction is "continue" and there are no per-file instructions. Handle lists each failing
 * file's local path in a Yes/No/Cancel dialog. Yes records per-file instructions that leave
 * delimiters as they are, No records ones that force consistent delimiters, and Cancel leaves the
 * handler untouched and signals the caller to stop.
 */
namespace com.ibm.team.filesystem.client.dilemma {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.IO;
    using com.ibm.team.foundation.ui;

    using com.ibm.team.filesystem.client.resources;
    using com.ibm.team.filesystem.rest.client.changeset;
    using com.ibm.team.filesystem.rest.client.core;
    using com.ibm.team.filesystem.rest.client.resource;
    using com.ibm.team.filesystem.client.rest.parameters;

    public class LineDelimiterDilemma {
        private ParmsLineDelimiterDilemmaHandler lineDelimiterDH;

		public LineDelimiterDilemma ()
		{
			lineDelimiterDH = new ParmsLineDelimiterDilemmaHandler ();
            // A null per-file array means only the general "continue" instruction applies until
            // Handle records answers.
            lineDelimiterDH.generalLineDelimiterErrorInstruction = "continue";
            lineDelimiterDH.lineDelimiterErrorInstructions = null;
        }

		public ParmsLineDelimiterDilemmaHandler Instruction {
			get { return lineDelimiterDH; }
		}
		
		/// <summary>
		/// Returns true only when the user cancels or dismisses the dialog; Yes and No return false
		/// so the operation proceeds. An empty failure array still shows the dialog, and Yes or No
		/// then store an empty instruction array.
		/// </summary>
		public bool Handle(DependencyObject parent, String title, LineDelimiterErrorDTO[] lineDelimiterFailures) {
			List<String> fullPaths = new List<String>();

			foreach(LineDelimiterErrorDTO lineDelimiterErrorDTO in lineDelimiterFailures)
			{
				fullPaths.Add(GetFullPath(lineDelimiterErrorDTO));
			}
			// The dialog detail has one local path per line.
			string msgDetail = String.Join("\n", fullPaths.ToArray());
			
			// Cancel is passed as the dialog's default result.
			MessageBoxResult result = MessageDialog.DetailedYesNoCancel(parent, title, FilesystemClientResources.LineDelimiterDilemmaMessage, msgDetail, MessageBoxResult.Cancel);

			if (result ==  MessageBoxResult.Yes) {
				// Each answer replaces any instructions stored by an earlier call, with one entry
				// per failure, in the same order.
				Instruction.lineDelimiterErrorInstructions = new ParmsLineDelimiterErrorInstructions[lineDelimiterFailures.Length];
				int counter = 0;
				foreach(LineDelimiterErrorDTO errorDTO in lineDelimiterFailures) {
					ParmsLineDelimiterErrorInstructions parmsLineDelimiterErrorInstructions = new ParmsLineDelimiterErrorInstructions();
					parmsLineDelimiterErrorInstructions.sandboxPath = errorDTO.Share.SandboxPath;
                    string fileNamePath = String.Join(Path.AltDirectorySeparatorChar.ToString(), errorDTO.FileName.Segments);
					// The server-side path is built with '/' and a leading separator, e.g.
					// segments ["src","a.txt"] give "src/a.txt" and then "/src/a.txt".
					parmsLineDelimiterErrorInstructions.filePath = Path.Combine(Path.AltDirectorySeparatorChar.ToString(), fileNamePath);
					parmsLineDelimiterErrorInstructions.forceConsistentDelimiters = false;
					Instruction.lineDelimiterErrorInstructions[counter++] = parmsLineDelimiterErrorInstructions;
				}
				return false;
			} else if (result == MessageBoxResult.No) {
				Instruction.lineDelimiterErrorInstructions = new ParmsLineDelimiterErrorInstructions[lineDelimiterFailures.Length];
				int counter = 0;
				foreach(LineDelimiterErrorDTO errorDTO in lineDelimiterFailures) {
					ParmsLineDelimiterErrorInstructions parmsLineDelimiterErrorInstructions = new ParmsLineDelimiterErrorInstructions();
					parmsLineDelimiterErrorInstructions.sandboxPath = errorDTO.Share.SandboxPath;
                    string fileNamePath = String.Join(Path.AltDirectorySeparatorChar.ToString(), errorDTO.FileName.Segments);
					parmsLineDelimiterErrorInstructions.filePath = Path.Combine(Path.AltDirectorySeparatorChar.ToString(), fileNamePath);
					// This flag is the only difference from the Yes branch.
					parmsLineDelimiterErrorInstructions.forceConsistentDelimiters = true;
					Instruction.lineDelimiterErrorInstructions[counter++] = parmsLineDelimiterErrorInstructions;
				}
				return false;
			} else {
				return true;
			}
		}

        /// <summary>
        /// Builds a local path by converting the sandbox path's '/' to the platform separator and
        /// appending the segments. For example, on Windows, "C:/ws/sb" with ["src","a.txt"] gives
        /// "C:\ws\sb\src\a.txt".
        /// </summary>
        private static String GetFullPath(LineDelimiterErrorDTO errorDTO)
        {
            String sandboxPath = errorDTO.Share.SandboxPath;
            sandboxPath = sandboxPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            String fileNamePath = String.Join(Path.DirectorySeparatorChar.ToString(), errorDTO.FileName.Segments);

            return Path.Combine(sandboxPath, fileNamePath);
        }
    }
}
