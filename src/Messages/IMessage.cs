/*
 * Name is serialized as the root "Name" property, which the server reads to route messages.
 */
namespace VoiceAssistant.Server.Messages
{
    public interface IMessage
    {
        string Name { get; }
    }
}
