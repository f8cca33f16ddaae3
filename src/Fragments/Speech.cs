/*
 * Reads a post's title and content aloud with Android text-to-speech in a bottom sheet with start,
 * pause and exit buttons. OnViewCreated finds the views, creates the engine with SpeakNow as its
 * init listener and SpeakCompleted as its progress listener, and builds the text to speak. When
 * init succeeds with English available, SpeakNow calls SpeakOut, so reading starts without a tap.
 * SpeakCompleted then swaps the progress bar and buttons as an utterance starts and ends. Every
 * field is static, so the nested listeners reach the engine and views without a reference to the
 * fragment.
 */
using Android.Content;
using Android.OS;
using Android.Speech.Tts;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.TextView;
using Microsoft.Maui.ApplicationModel;
using System;
using Wordpress.Helpers;
using Object = Java.Lang.Object;

namespace Wordpress.Fragments;

public class Speech : BottomSheetDialogFragment
{
    /// <summary>
    /// Because these are static, a second instance's OnViewCreated overwrites them, and the
    /// listeners then act on the newer instance's views.
    /// </summary>
    private static MaterialTextView _startBtn;
    private static MaterialTextView _pauseBtn;
    private static MaterialTextView _exitBtn;
    private static ProgressBar _progress;
    /// <summary>
    /// OnPause sets this to null after shutdown and OnResume recreates it. The nested listeners
    /// read it through this field, so they always use the current engine.
    /// </summary>
    private static TextToSpeech _tts;
    /// <summary>
    /// Built once per view. SpeakOut speaks it whole on each call, so start after pause reads from
    /// the beginning.
    /// </summary>
    private static ReadOnlyMemory<char> _speechText;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        if (inflater == null)
            return null;

        return inflater.Inflate(Resource.Layout.Speech, null);
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        _startBtn = view?.FindViewById<MaterialTextView>(Resource.Id.startBtn);
        _pauseBtn = view?.FindViewById<MaterialTextView>(Resource.Id.pauseBtn);
        _exitBtn = view?.FindViewById<MaterialTextView>(Resource.Id.exitBtn);
        _progress = view?.FindViewById<ProgressBar>(Resource.Id.progress);

        _tts = new TextToSpeech(Activity, new SpeakNow());
        _tts?.SetOnUtteranceProgressListener(new SpeakCompleted());

        ArabicToEnglish eng = new();

        // Arguments must hold postTitle and postContent. Only the title goes through
        // ArabicToEnglish.Filter. It is joined to the content with no separator, and ExtractText
        // runs on the joined string.
        _speechText = Function.ExtractText((eng.Filter(Arguments.GetString("postTitle").AsMemory()) + Arguments.GetString("postContent")).AsMemory()).AsMemory();

        if (_startBtn != null)
            _startBtn.Click += (_, _) => SpeakOut();

        if (_pauseBtn != null) _pauseBtn.Click += pause_Click;

        if (_exitBtn != null)
            _exitBtn.Click += (_, _) => Dismiss();
    }

    /// <summary>
    /// Stop keeps no position in the text. The buttons are swapped here directly rather than
    /// through SpeakCompleted, and any exception is swallowed.
    /// </summary>
    private static void pause_Click(object sender, EventArgs e)
    {
        try
        {
            _startBtn.Visibility = ViewStates.Visible;
            _pauseBtn.Visibility = ViewStates.Gone;

            _tts?.Stop();
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Called by the start button and by SpeakNow.OnInit. Start is hidden and the progress bar
    /// shown until SpeakCompleted.OnStart replaces them with the pause button. QueueMode.Flush
    /// drops anything still queued, so a repeated call restarts the text. A null engine makes
    /// result null, so no toast is shown.
    /// </summary>
    private static void SpeakOut()
    {
        try
        {
            _startBtn.Visibility = ViewStates.Gone;
            _progress.Visibility = ViewStates.Visible;

            Bundle bundle = new();
            bundle.PutString(TextToSpeech.Engine.KeyParamUtteranceId, "");
            var result = _tts?.Speak(_speechText.ToString(), QueueMode.Flush, bundle, "voice player");

            if (result is OperationResult.Error)
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Toast.MakeText(Android.App.Application.Context, "Error in converting Text to Speech!", ToastLength.Long)?.Show();
                });
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Shutting the engine down on pause releases it; OnResume creates it again, and it reads from
    /// the beginning once ready.
    /// </summary>
    public override void OnPause()
    {
        try
        {
            if (_tts != null)
            {
                _tts.Stop();
                _tts.Shutdown();
                _tts = null;
            }
        }
        catch
        {
            // ignored
        }

        base.OnPause();
    }

    public override void OnResume()
    {
        base.OnResume();
        try
        {
            // On the first resume the engine made in OnViewCreated still exists, so a new one is
            // created only after OnPause has cleared the field.
            if (_tts == null)
            {
                _tts = new TextToSpeech(Activity, new SpeakNow());
                _tts.SetOnUtteranceProgressListener(new SpeakCompleted());
            }
        }
        catch
        {
            // ignored
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        try
        {
            // After OnPause the field is already null, so there is nothing to stop here.
            if (_tts == null)
            {
                return;
            }

            _tts.Stop();
            _tts.Shutdown();
        }
        catch
        {
            // ignored
        }
    }

    private class SpeakNow : Object, TextToSpeech.IOnInitListener
    {
        public void OnInit(OperationResult status)
        {
            try
            {
                if (status == OperationResult.Success)
                {
                    // Set language
                    var res = _tts?.SetLanguage(Java.Util.Locale.English);
                    // Missing data or no support only shows a toast. Any other result sets English
                    // again and starts speaking.
                    if (res == LanguageAvailableResult.MissingData || res == LanguageAvailableResult.NotSupported)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Toast.MakeText(Android.App.Application.Context, "The Language is not supported!", ToastLength.Long)?.Show();
                        });
                    }
                    else
                    {
                        _tts.SetLanguage(Java.Util.Locale.English);
                        SpeakOut();
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Toast.MakeText(Android.App.Application.Context, "Initialization failed", ToastLength.Long)?.Show();
                    });
                }
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Android calls these methods off the UI thread, so view changes are posted to the main
    /// thread.
    /// </summary>
    private class SpeakCompleted : UtteranceProgressListener
    {
        public override void OnDone(string utteranceId)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _startBtn.Visibility = ViewStates.Visible;
                _pauseBtn.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Neither error overload changes the buttons or the progress bar.
        /// </summary>
        public override void OnError(string utteranceId, [Android.Runtime.GeneratedEnum] TextToSpeechError errorCode)
        {
            base.OnError(utteranceId, errorCode);
        }

        public override void OnError(string utteranceId)
        {
        }

        public override void OnStart(string utteranceId)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _progress.Visibility = ViewStates.Gone;
                _startBtn.Visibility = ViewStates.Gone;

                _pauseBtn.Visibility = ViewStates.Visible;
            });
        }
    }
}
