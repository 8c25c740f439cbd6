/*
 * Carries only its Name and is sent on connect to request commands.
 */
namespace VoiceAssistant.Server.Messages
{
    public class CommandsNeededMessage : IMessage
    {
        public string Name => nameof(CommandsNeededMessage);
    }
}
