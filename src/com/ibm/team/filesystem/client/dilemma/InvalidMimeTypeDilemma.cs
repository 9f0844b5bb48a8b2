/*
 * Wraps the instruction object for invalid MIME type errors, with its general instruction set to
 * "cancel" by default. InvalidMimeDilemmaGeneralInstruction reads and writes that same field, and
 * Instruction returns the object itself. A change made through the property therefore shows up in
 * whatever is passed on.
 */
using System;
using com.ibm.team.filesystem.client.rest.parameters;

namespace com.ibm.team.filesystem.client.dilemma
{
    public class InvalidMimeTypeDilemma
    {
        private ParmsInvalidMimeTypeDilemmaHandler invalidMimeDilemma;

        public InvalidMimeTypeDilemma()
        {
            invalidMimeDilemma = new ParmsInvalidMimeTypeDilemmaHandler();
            invalidMimeDilemma.generalInstruction = "cancel";
        }

        public ParmsInvalidMimeTypeDilemmaHandler Instruction
        {
            get
            {
                return invalidMimeDilemma;
            }
        }

        public String InvalidMimeDilemmaGeneralInstruction
        {
            get
            {
                return invalidMimeDilemma.generalInstruction;
            }
            set
            {
                invalidMimeDilemma.generalInstruction = value;
            }
        }
    }
}
