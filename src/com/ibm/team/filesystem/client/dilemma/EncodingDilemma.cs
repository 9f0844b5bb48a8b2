/*
 * Holds the instructions that tell a daemon operation how to treat files with encoding errors, and
 * asks the user about failures that came back without a direction. By default the general
 * instruction is "continue", default handling is on and there are no per-file instructions. When
 * the user confirms, Handle writes per-file ignore-encoding instructions into the same Parms
 * object that Instruction returns. Callers that pass that object on therefore carry the user's
 * choice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.foundation.core.io;
using com.ibm.team.foundation.ui;
using com.ibm.team.filesystem.client.resources;

namespace com.ibm.team.filesystem.client.dilemma
{
    public class EncodingDilemma
    {
        /// <summary>
        /// Created in the constructor and never replaced. Handle changes its per-file instruction
        /// array in place.
        /// </summary>
        private ParmsEncodingDilemmaHandler encodingDH;

        public EncodingDilemma()
        {
            encodingDH = new ParmsEncodingDilemmaHandler();

            encodingDH.generalEncodingErrorInstruction = "continue";
            encodingDH.performDefaultHandling = true;
            encodingDH.encodingErrorInstructions = null;
        }
        /// <remarks>{@link IEncodingDilemmaHandler} to keep composite commands implemented the same
        /// regardless of whether the composite is remote or local the instructions
        /// are passed in the options</remarks>
        public ParmsEncodingDilemmaHandler Instruction
        {
            get
            {
                return encodingDH;
            }
        }

        /// <summary>
        /// Only failures whose DirectionProvided is false are listed and turned into instructions.
        /// The dialog defaults to Cancel. On OK the method returns true; otherwise it returns false
        /// and leaves the existing instructions unchanged.
        /// </summary>
        public bool Handle(DependencyObject parent, string title, EncodingErrorDTO[] encodingFailures)
        {
            List<EncodingErrorDTO> indeterminates = new List<EncodingErrorDTO>();
            List<String> shareablePaths = new List<String>();
            foreach (EncodingErrorDTO failure in encodingFailures)
            {
                if (!failure.DirectionProvided)
                {
                    indeterminates.Add(failure);
                    shareablePaths.Add(GetFullPath(failure.Shareable));
                }
            }
            // Puts one full path on each line of the dialog's details text.
            string detailsText = String.Join("\n", shareablePaths.ToArray());
            MessageBoxResult userIntent = MessageDialog.DetailedOkCancel(parent, title, FilesystemClientResources.EncodingDilemmaMessage1, detailsText, MessageBoxResult.Cancel);

            if (userIntent == MessageBoxResult.OK)
            {
                // Replaces any earlier per-file array. Its length equals the number of undirected
                // failures, so it is empty if every failure already had a direction.
                Instruction.encodingErrorInstructions = new ParmsEncodingErrorInstructions[indeterminates.Count];
                int i = 0;
                foreach (EncodingErrorDTO failure in indeterminates)
                {
                    ParmsEncodingErrorInstructions instruction = new ParmsEncodingErrorInstructions();
                    instruction.sandboxPath = failure.Shareable.SandboxPath;
                    // Joins the path with forward slashes and roots it. For example, segments
                    // ["src","a.txt"] become "src/a.txt" and then "/src/a.txt", because
                    // Path.Combine adds no extra separator after "/".
                    string relativePath = string.Join(Path.AltDirectorySeparatorChar.ToString(), failure.Shareable.RelativePath.Segments);
                    instruction.filePath = Path.Combine(Path.AltDirectorySeparatorChar.ToString(), relativePath);
                    instruction.ignoreEncoding = true;
                    Instruction.encodingErrorInstructions[i++] = instruction;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a display path with the platform separator. For example, on Windows sandbox
        /// "C:/ws" with segments ["src","a.txt"] gives "C:\ws\src\a.txt".
        /// </summary>
        private static String GetFullPath(ShareableDTO shareableDTO)
        {
            String sandboxPath = shareableDTO.SandboxPath;
            sandboxPath = sandboxPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            string relativePath = string.Join(Path.DirectorySeparatorChar.ToString(), shareableDTO.RelativePath.Segments);
            return Path.Combine(sandboxPath, relativePath);
        }
    }
}
