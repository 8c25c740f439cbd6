/*
 * Pins down by example the dictionary that GrammarParser.CreateTree builds from command phrases:
 * which key each phrase gets and which words are listed under it.
 */
using System.Collections.Generic;
using VoiceAssistant.Server.SpeechToText;
using Xunit;

namespace VoiceAssistant.Server.Tests
{
    public class GrammarParserTests
    {
        [Fact]
        public void CreateTreeFollowsItsRules()
        {
            Assert.Equal(new List<string> { "door" }, GrammarParser.CreateTree(new[] { "open door" })["open"]);
            // A braced entry is keyed by its choices, without the name and colon.
            Assert.Empty(GrammarParser.CreateTree(new[] { "{color:red|blue}" })["red|blue"]);

            // An unclosed brace drops the rest of the phrase.
            var malformed = GrammarParser.CreateTree(new[] { "close window {bad lamp" });
            Assert.Equal(new[] { "close" }, malformed.Keys);
            Assert.Equal(new List<string> { "window" }, malformed["close"]);

            // A stray closing brace drops its word and all after it.
            var closed = GrammarParser.CreateTree(new[] { "turn off} lamp" });
            Assert.Equal(new[] { "turn" }, closed.Keys);
            Assert.Empty(closed["turn"]);

            // Phrases with the same first word share one key, and for "dim lights now" the listed
            // word is "now", not "lights".
            var keyed = GrammarParser.CreateTree(new[] { "lights", "dim lights now", "dim lamp" });
            Assert.Empty(keyed["lights"]);
            Assert.Equal(new List<string> { "now", "lamp" }, keyed["dim"]);
        }
    }
}
