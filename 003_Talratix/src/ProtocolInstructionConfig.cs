/*
 * Holds a protocol's localized title, scan and setup instructions, plus the action that follows
 * them. All four values are set once in the constructor and never change.
 */
namespace Talratix
{
    internal class ProtocolInstructionConfig
    {
        public readonly string Title;
        public readonly string ScanInstructions;
        public readonly string SetupInstructions;
        public readonly InstructionAction Action;

        public ProtocolInstructionConfig(string title, string scanInstructions, string setupInstructions, InstructionAction action)
        {
            Title = title;
            ScanInstructions = scanInstructions;
            SetupInstructions = setupInstructions;
            Action = action;
        }
    }
}
