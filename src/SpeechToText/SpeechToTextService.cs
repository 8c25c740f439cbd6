/*
 * Wraps System.Speech's SpeechRecognitionEngine, listening continuously on the default audio
 * device. Recognized text goes to each listener in registration order. ReloadPhrases replaces the
 * single grammar built by GrammarParser.
 */
using System.Collections.Generic;
using System.Speech.Recognition;

namespace VoiceAssistant.Server.SpeechToText
{
    public class SpeechToTextService
    {
        private readonly SpeechRecognitionEngine recognitionService;
        private readonly List<ISpeechToTextListener> listeners = new List<ISpeechToTextListener>();
        /// <summary>
        /// The one grammar currently loaded; it stays null until the first ReloadPhrases call.
        /// </summary>
        private Grammar instructions;

        public SpeechToTextService()
        {
            recognitionService = new SpeechRecognitionEngine();
            recognitionService.SpeechRecognized += OnSpeechRecognized;
        }

        public void AddListener(ISpeechToTextListener listener)
        {
            listeners.Add(listener);
        }

        /// <summary>
        /// Starts with no grammar: grammars are loaded by ReloadPhrases, before or after Start.
        /// </summary>
        public void Start()
        {
            recognitionService.SetInputToDefaultAudioDevice();
            // Multiple mode keeps recognizing after each result instead of stopping after the
            // first one.
            recognitionService.RecognizeAsync(RecognizeMode.Multiple);
        }

        public void ReloadPhrases (string[] phrases)
        {
            // The grammar loaded before is unloaded, so only the latest phrases are heard.
            if (instructions != null)
                recognitionService.UnloadGrammar(instructions);

            instructions = GrammarParser.Parse(phrases);
            recognitionService.LoadGrammar(instructions);
        }

        /// <summary>
        /// Each listener is awaited before the next one, so a slow listener delays the ones after
        /// it.
        /// </summary>
        private async void OnSpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            foreach (var listener in listeners)
            {
                await listener.PhraseRecognized(e.Result.Text);
            }
        }
    }
}
