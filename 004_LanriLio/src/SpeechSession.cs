/*
 * Drives the device's text-to-speech engine through Xamarin.Essentials. SetValue picks a device
 * locale matching a two-letter language code, stores it in the shared speech options and reports
 * it through RefreshValue. SendString speaks text on a background task that uses those options,
 * and Poll and StopAsync cancel that task. The async lock covers each start and cancel, so at most
 * one utterance task and token source exist at a time.
 */
using LanriLio;
using LanriLio.Util;
using Nito.AsyncEx;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

internal abstract class SpeechSession : DeviceProtocol
{
    private static readonly Logger logger = Logger.GetInstance(Constants.LOG_TAG_BASE, "TextToSpeechService");

    private CancellationTokenSource cancelSource = null;
    private Task task = null;
    private readonly SpeechOptions options = new SpeechOptions();
    private readonly AsyncLock mutex = new AsyncLock();

    public SpeechSession(PanelProtocol app, string oshost, string service) : base(app, oshost, service) { }

    protected override Task RefreshValue()
    {
        Locale locale;
        // The loop body runs at most once: it sends the chosen locale's two-letter code, or
        // nothing if no locale has been set yet.
        for (locale = options.Locale; locale != null; locale = null)
            base.SendText(ConvertISO3ToISO2(locale.Language));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Callers hold the mutex. Awaiting the task before disposing its token source lets the
    /// cancelled SpeakAsync finish with a live token; the task swallows the cancellation, so the
    /// await does not throw.
    /// </summary>
    private async Task CancelSpeakAsync()
    {
        if (task != null)
        {
            cancelSource.Cancel();
            await task;
            cancelSource.Dispose();
            task = null;
        }
    }

    /// <summary>
    /// Two-letter codes pass through unchanged; "eng", for example, matches the neutral culture
    /// whose three-letter name is "eng" and becomes "en". Any other length throws.
    /// </summary>
    private string ConvertISO3ToISO2(string iso3)
    {
        switch (iso3.Length)
        {
            case 2: return iso3;
            case 3:
                CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
                CultureInfo  culture = cultures.Where(c => c.ThreeLetterISOLanguageName == iso3).FirstOrDefault<CultureInfo>();
                if (culture == null)
                    throw new InvalidOperationException(@"No culture found for ISO 639-1 language ID """ + iso3 + @""".");
                return culture.TwoLetterISOLanguageName;
            default:
                throw new InvalidOperationException(@"Language ID """ + iso3 + @""" is invalid. It must be 2 or 3 characters for ISO 639-1 or ISO 639-2 respectively.");
        }
    }

    protected override async Task<JToken> SetValue(JObject input)
    {
        string language = (string)input["language"];
        try
        {
            var locales = await TextToSpeech.GetLocalesAsync();
            // If no device locale converts to the requested code, the options keep their previous
            // locale and nothing is reported.
            Locale locale = locales.Where(l => ConvertISO3ToISO2(l.Language) == language).FirstOrDefault();
            if (locale != null)
            {
                options.Locale = locale;
                await RefreshValue();
            }
        }
        catch (Exception)
        {
            // Any failure here, including a throw from the code conversion, surfaces as this one
            // error.
            throw new LanriLioException(new TimeoutError(Constants.ERROR_OSSERVICE_QUERY_FAILED, true));
        }

        return JValue.CreateUndefined();
    }

    protected override async Task<JToken> SendString(JObject input)
    {
        using (IDisposable releaser = await mutex.LockAsync())
        {
            await CancelSpeakAsync();
            cancelSource = new CancellationTokenSource();
            CancellationToken token = cancelSource.Token;
            // SendString returns once the task is started, without waiting for the speech to end.
            task = Task.Run(async () =>
            {
                RequestMode();
                try
                {
                    await TextToSpeech.SpeakAsync((string)input[@"text"], options, token);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    logger.Warning(@"Failed to speak (is TTS service installed and configured on device?): " + ex.Message);
                }

                // Runs after speech finishes, fails or is cancelled.
                InitializeHwIdAsync();
            });
        }

        return JValue.CreateUndefined();
    }

    protected override async Task<JToken> Poll(JObject input)
    {
        using (IDisposable releaser = await mutex.LockAsync())
            await CancelSpeakAsync();

        return JValue.CreateUndefined();
    }

    protected override async Task InitializeAsync()
    {
        await ResetAsync(null);
    }

    protected override async Task StopAsync()
    {
        await Poll(null);
    }
}
// vim: tw=120 ts=4 sw=4 sts=4 et :
