// Stand-in for Android.Speech.Tts of Mono.Android: the text-to-speech engine records what it speaks in Host.Records
// ("speak: ...") and calls the init and utterance listeners on the main thread as the engine's callbacks would.
using Android.Content;
using Android.OS;
using StandIn;

namespace Android.Speech.Tts
{
    public enum OperationResult { Error = -1, Stopped = -2, Success = 0 }
    public enum QueueMode { Flush = 0, Add = 1 }
    public enum LanguageAvailableResult { MissingData = -1, NotSupported = -2, Available = 0, CountryAvailable = 1, CountryVarAvailable = 2 }
    public enum TextToSpeechError { Synthesis = -3, Service = -4, Output = -5, Network = -6, NetworkTimeout = -7, InvalidRequest = -8, NotInstalledYet = -9 }

    public abstract class UtteranceProgressListener : Java.Lang.Object
    {
        public abstract void OnStart(string? utteranceId);
        public abstract void OnDone(string? utteranceId);
        public abstract void OnError(string? utteranceId);
        public virtual void OnError(string? utteranceId, [Android.Runtime.GeneratedEnum] TextToSpeechError errorCode) => OnError(utteranceId);
        public virtual void OnStop(string? utteranceId, bool interrupted) { }
    }

    public class TextToSpeech : Java.Lang.Object
    {
        public interface IOnInitListener { void OnInit([Android.Runtime.GeneratedEnum] OperationResult status); }

        public static class Engine
        {
            public const string KeyParamUtteranceId = "utteranceId";
        }

        private UtteranceProgressListener? _listener;
        private bool _shutdown;
        private int _generation;

        public TextToSpeech(Context? context, IOnInitListener? listener) : this(context, listener, null) { }

        public TextToSpeech(Context? context, IOnInitListener? listener, string? engine)
        {
            // Init always reports Success, and the context and engine name are ignored, whereas
            // Android can report Error when no engine binds.
            if (listener != null) Host.Post(() => listener.OnInit(OperationResult.Success));
        }

        public bool IsSpeaking { get; private set; }
        public Java.Util.Locale? Language { get; private set; }

        public OperationResult SetOnUtteranceProgressListener(UtteranceProgressListener? listener)
        {
            _listener = listener;
            return OperationResult.Success;
        }

        public LanguageAvailableResult SetLanguage(Java.Util.Locale? loc)
        {
            if (_shutdown) return LanguageAvailableResult.NotSupported;
            Language = loc;
            // Every locale is accepted, null included, where Android reports MissingData or
            // NotSupported for languages the engine lacks.
            return LanguageAvailableResult.Available;
        }

        /// <summary>Records "speak: text", then posts the listener's OnStart, and OnDone once the text is read (60 ms a character).</summary>
        public OperationResult Speak(string? text, QueueMode queueMode, Bundle? @params, string? utteranceId)
        {
            if (_shutdown || text == null) return OperationResult.Error;
            Host.Record("speak: " + System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim());
            IsSpeaking = true;
            // queueMode is ignored. A new Speak bumps the generation, so an earlier utterance
            // never gets its OnDone, even under Add, where Android would finish it and report
            // both.
            var generation = ++_generation;
            Host.Post(() => { if (generation == _generation) _listener?.OnStart(utteranceId); });
            Host.PostDelayed(() =>
            {
                if (generation != _generation) return;
                IsSpeaking = false;
                _listener?.OnDone(utteranceId);
            }, text.Length * 60L);
            return OperationResult.Success;
        }

        public OperationResult Stop()
        {
            if (IsSpeaking)
            {
                var listener = _listener;
                Host.Post(() => listener?.OnStop(null, true));
            }
            _generation++;
            IsSpeaking = false;
            return OperationResult.Success;
        }

        public void Shutdown()
        {
            Stop();
            _shutdown = true;
        }
    }
}
