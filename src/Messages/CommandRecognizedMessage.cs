/*
 * Sent to a client, carrying the recognized phrase text in Command.
 */
namespace VoiceAssistant.Server.Messages
{
    public class CommandRecognizedMessage : IMessage
    {
        public string Name => nameof(CommandRecognizedMessage);
        public string Command { get; set; }
    }
}
