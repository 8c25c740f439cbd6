/*
 * Turns command phrases into a System.Speech grammar. CreateTree maps each phrase's first word, or
 * its group's options, to the later words that follow it across all phrases. For example, "open
 * browser" and "open mail" give open → [browser, mail]. Parse makes every key a command,
 * optionally followed by one of its listed words. Every phrase and word is traced to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Speech.Recognition;
using VoiceAssistant.Server;

namespace VoiceAssistant.Server.SpeechToText
{
    public class GrammarParser
    {
        public static Dictionary<string, List<string>> CreateTree (string[] phrases)
        {
            var tree = new Dictionary<string, List<string>>();

            // For "{color:red|blue}", group 1 is "red|blue": the text after the first colon up to
            // the closing brace.
            var regexPattern = @"^{\S+:(\S+(?:\s\S+)*(\|\S+(?:\s\S+)*)*)}";

            // phrases must not be null, since its Length is read directly.
            for (int phraseIndex = 0; phraseIndex < phrases.Length; phraseIndex++)
            {
                string phrase = phrases[phraseIndex];
                Console.WriteLine($"\n[DEBUG] Parsing phrase: \"{phrase}\"");

                // Split phrase
                var words = phrase.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                string currentGroup = String.Empty;

                for (int i = 0; i < words.Length; i++)
                {
                    var word = words[i];
                    Console.WriteLine($"[DEBUG] Checking word \"{word}\"");

                    // RemoveEmptyEntries guarantees that each word has at least one character, so
                    // both word[0] and the last character exist.
                    bool isStartOfGroup = word[0] == '{';
                    if (isStartOfGroup)
                    {
                        Console.WriteLine($"[DEBUG] Group start.");
                        if (!Regex.IsMatch(word, regexPattern))
                        {
                            Console.WriteLine($"[DEBUG] Invalid group regex.");
                            // A group that fails the pattern, such as "{red}" with no colon, drops
                            // the rest of this phrase.
                            break;
                        }

                        // Replace leaves only the options, so "{color:red|blue}" becomes
                        // "red|blue" and the name before the colon is discarded.
                        var groupName = Regex.Replace(word, regexPattern, "$1");
                        Console.WriteLine($"[DEBUG] Group name \"{groupName}\".");

                        if (!tree.ContainsKey(groupName))
                        {
                            Console.WriteLine($"[DEBUG] New group created \"{groupName}\".");
                            currentGroup = groupName;
                            tree[groupName] = new List<string>();
                        }

                        // We need to reread current word
                        words[i] = groupName;
                        // Putting the options back into words[i] and stepping back reprocesses
                        // them as a plain word. For "{c:red|blue} car", "red|blue" is already a
                        // key, so it is not added, and "car" then goes into tree["red|blue"].
                        i--;
                        continue;
                    }

                    bool isEndOfGroup = word[word.Length - 1] == '}';
                    if (isEndOfGroup)
                    {
                        Console.WriteLine("[DEBUG] Group closed.");
                        // A word ending in "}" without starting with "{" stops the phrase here.
                        break;
                    }

                    if (string.IsNullOrEmpty(currentGroup))
                    {
                        // The first plain word of a phrase becomes a key, with an empty list when it
                        // is new, and later words attach to it.
                        if (!tree.ContainsKey(word))
                            tree[word] = new List<string>();
                        currentGroup = word;
                        continue;
                    }

                    // Words that are already keys, including a reread group's options, are not
                    // added as alternatives. For "turn light on", turn → [light, on].
                    if (!tree.ContainsKey(word)) tree[currentGroup].Add(word);

                    if (i == words.Length - 1)
                        currentGroup = String.Empty;
                }
            }

            return tree;
        }

        public static Grammar Parse (string[] phrases)
        {
            var grammarBuilder = new GrammarBuilder();
            var commands = new Choices();
            var tree = CreateTree(phrases);

            // Each key is one command: its word, or any one option of a group such as "red|blue",
            // followed by one of its alternatives when it has any. A phrase is heard when it is any
            // one command.
            foreach (var element in tree.Where(e => e.Value.Count == 0).Select(e => e.Key))
            {
                // Adding the split array makes each option of a key like "red|blue" a separate
                // single-word command.
                commands.Add(element.Split('|'));
            }

            foreach (var element in tree.Where(e => e.Value.Count > 0))
            {
                var choices = new Choices(element.Value.ToArray());
                // The key's options are split the same way, so "red|blue" → [car] accepts "red
                // car" or "blue car".
                var command = new GrammarBuilder(new Choices(element.Key.Split('|')));
                command.Append(choices);
                commands.Add(command);
            }

            grammarBuilder.Append(commands);
            return new Grammar(grammarBuilder);
        }
    }
}
