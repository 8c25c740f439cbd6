/*
 * The client's reply, listing the phrases that become the recognition grammar.
 */
namespace VoiceAssistant.Server.Messages
{
    public class SetCommandsMessage : IMessage
    {
        public string Name => nameof(SetCommandsMessage);
        public string[] Commands { get; set; }
    }
}
