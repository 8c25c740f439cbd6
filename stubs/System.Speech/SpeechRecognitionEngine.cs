// Stands in for Windows' speech recognizer and microphone, which can't be had here. The default
// audio device is the text file named by the environment variable SPEECH_INPUT: each line appended
// to it after recognition starts is one utterance, recognized when its words match a loaded grammar.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace System.Speech.Recognition
{
    public enum RecognizeMode
    {
        Multiple
    }

    public class SpeechRecognitionEngine
    {
        private readonly List<Grammar> grammars = new List<Grammar>();
        private StreamReader input;

        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

        public void SetInputToDefaultAudioDevice()
        {
            var path = Environment.GetEnvironmentVariable("SPEECH_INPUT");
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("No audio input device: SPEECH_INPUT names no file.");

            input = new StreamReader(new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        }

        public void LoadGrammar(Grammar grammar)
        {
            lock (grammars)
            {
                grammars.Add(grammar);
            }
        }

        public void UnloadGrammar(Grammar grammar)
        {
            lock (grammars)
            {
                grammars.Remove(grammar);
            }
        }

        /// <summary>
        /// Listens in the background, line after line, until the process ends.
        /// </summary>
        public void RecognizeAsync(RecognizeMode mode)
        {
            input.BaseStream.Seek(0, SeekOrigin.End);
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            var heard = string.Empty;
            while (true)
            {
                heard += await input.ReadToEndAsync();
                int end;
                while ((end = heard.IndexOf('\n')) >= 0)
                {
                    Recognize(heard.Substring(0, end));
                    heard = heard.Substring(end + 1);
                }

                await Task.Delay(50);
            }
        }

        private void Recognize(string line)
        {
            var text = string.Join(" ", Grammar.Words(line));
            if (text.Length == 0)
                return;

            bool matched;
            lock (grammars)
            {
                matched = grammars.Any(g => g.Matches(text));
            }

            if (matched)
                SpeechRecognized?.Invoke(this, new SpeechRecognizedEventArgs(new RecognitionResult(text)));
        }
    }

    public class SpeechRecognizedEventArgs : EventArgs
    {
        public SpeechRecognizedEventArgs(RecognitionResult result)
        {
            Result = result;
        }

        public RecognitionResult Result { get; }
    }

    public class RecognitionResult
    {
        public RecognitionResult(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    /// <summary>
    /// Holds the builder's parts as one pattern over the heard words, each word led by a space.
    /// </summary>
    public class Grammar
    {
        private readonly Regex pattern;

        public Grammar(GrammarBuilder builder)
        {
            pattern = new Regex("^" + string.Concat(builder.Parts) + "$", RegexOptions.IgnoreCase);
        }

        internal static string[] Words(string text)
        {
            return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static string Pattern(string text)
        {
            return string.Concat(Words(text).Select(w => " " + Regex.Escape(w)));
        }

        internal bool Matches(string text)
        {
            return pattern.IsMatch(" " + text);
        }
    }

    public class GrammarBuilder
    {
        internal readonly List<string> Parts = new List<string>();

        public GrammarBuilder()
        {
        }

        public GrammarBuilder(Choices alternatives)
        {
            Append(alternatives);
        }

        public void Append(Choices alternatives)
        {
            Parts.Add("(?:" + string.Join("|", alternatives.Alternatives) + ")");
        }
    }

    /// <summary>
    /// Holds each alternative as a pattern: a string by its words, a GrammarBuilder by its parts.
    /// </summary>
    public class Choices
    {
        internal readonly List<string> Alternatives = new List<string>();

        public Choices(params string[] alternatives)
        {
            Add(alternatives);
        }

        public void Add(params string[] alternatives)
        {
            Alternatives.AddRange(alternatives.Select(Grammar.Pattern));
        }

        public void Add(params GrammarBuilder[] alternatives)
        {
            Alternatives.AddRange(alternatives.Select(b => string.Concat(b.Parts)));
        }
    }
}
