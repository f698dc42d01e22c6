/*
 * Base for one video upload moving through a fixed pipeline. InitAsync has the subclass prepare
 * the output, then fetches an upload credential for its width, height and rotation. StartAsync
 * runs the subclass's transcoding, and subclasses call UploadAsync to send a file with that
 * credential. Each step reports through UpdateStatus, which stores Status and ErrorReason and
 * raises StatusUpdate. InitAsync is the only place credential is set, so it must complete before
 * any upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;

namespace Talratix
{
    abstract class VideoUpload
    {
        // Shared restrictions
        public const double MaxLengthSecs = 120;
        public const uint MaxInputBitrate = 3 * 1000 * 1000; // 3 Mbps
        public const uint MaxOutputWidth = 1280;
        public const uint MaxOutputHeight = 720;

        public static readonly List<String> SupportedFileTypes = new List<string>
        {
            ".wmv", ".mp4", ".avi", ".mov", ".mpg", ".mpeg", ".mkv"
        };

        public static readonly List<String> SupportedVideoMimeTypes = new List<string>
        {
            "video/mp4", "video/quicktime", "video/x-matroska", "video/mp2ts", "video/webm", "video/3gpp"
        };

        public long Id { get; }

        /// <summary>
        /// Only None and InProgress count as valid; every other status, including the Pending that
        /// InitAsync sets on success, reads false.
        /// </summary>
        public bool IsValid => Status == VideoUploadStatus.None || Status == VideoUploadStatus.InProgress;
        public VideoUploadStatus Status { get; private set; }
        public VideoUploadErrorReason ErrorReason { get; private set; }

        public string DAppName { get; }
        public string OutputPath { get; protected set; }

        public double Progress { get; protected set; }

        /// <summary>
        /// Both start as empty lambdas so they work with no subscriber; UpdateStatus also tolerates
        /// StatusUpdate being set to null.
        /// </summary>
        public Action<VideoUpload> StatusUpdate = (x) => { };
        public Action<VideoUpload> ProgressUpdate = (x) => { };

        protected CancellationTokenSource uploadCTS;
        protected StudioVideoUploadCredential credential;

        public VideoUpload(String dAppName, long id)
        {
            Id = id;
            DAppName = dAppName;
        }

        protected void UpdateStatus(VideoUploadStatus status, VideoUploadErrorReason reason)
        {
            Status = status;
            ErrorReason = reason;
            StatusUpdate?.Invoke(this);
        }

        #region Pipeline

        public async Task<bool> InitAsync(CancellationToken ctoken)
        {
            // If preparation fails, the pipeline stops here with the subclass's own reason, and no
            // credential is requested.
            var result = await PrepareOutputAsync(ctoken);
            if (result.ErrorReason != VideoUploadErrorReason.None)
            {
                UpdateStatus(VideoUploadStatus.Failed, result.ErrorReason);
                return false;
            }

            var outputWidth = result.Width;
            var outputHeight = result.Height;
            var outputRotation = result.Rotation;

            // The credential request runs inside a dispatched function and reports back through
            // this source. Asynchronous continuations keep the rest of InitAsync from running
            // inside SetResult, and so inside the dispatched code.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The error callback writes this flag and InitAsync reads it after the await; it is
            // what separates an aspect-ratio refusal from any other credential failure.
            var isAspectRatioError = false;
            var dispatch = new DispatchedFunc(async () =>
            {
                var resultBroker = await new DataBroker().GetDAppVideoUploadCredentialAsync(DAppName, outputWidth, outputHeight, outputRotation, errorArgs =>
                {
                    if (errorArgs.Ex is ApiException apiEx)
                    {
                        var errorName = Util.GetErrorName(apiEx);
                        // An API error with this name is not logged, and it later maps to
                        // InvalidAspectRatio instead of Credentials.
                        isAspectRatioError = errorName == "InvalidVideoAspectRatio";
                    }

                    if (!isAspectRatioError)
                    {
                        Util.LogEx(errorArgs.Ex);
                    }

                    return true;
                }, ctoken);

                credential = resultBroker.Data;
                tcs.SetResult(resultBroker.Succeeded);
            });

            AppContext.Dispatch(dispatch);

            var success = await tcs.Task;

            if (success)
            {
                UpdateStatus(VideoUploadStatus.Pending, VideoUploadErrorReason.None);
                return true;
            }
            else
            {
                var reason = isAspectRatioError ? VideoUploadErrorReason.InvalidAspectRatio : VideoUploadErrorReason.Credentials;
                UpdateStatus(VideoUploadStatus.Failed, reason);
                return false;
            }
        }
        
        protected abstract Task<VideoUploadPrepareResult> PrepareOutputAsync(CancellationToken ctoken);

        public async Task<bool> StartAsync()
        {
            // A new token source is created on each start; Cancel later cancels and disposes it.
            uploadCTS = new CancellationTokenSource();

            bool result = await TranscodeAsync();
            if (result)
            {
                UpdateStatus(VideoUploadStatus.InProgress, VideoUploadErrorReason.None);
            }
            else
            {
                UpdateStatus(VideoUploadStatus.Failed, VideoUploadErrorReason.Transcoding);
            }

            return result;
        }

        protected abstract Task<bool> TranscodeAsync();

        protected async Task<VideoUploadStatus> UploadAsync(string path, CancellationToken ctoken)
        {
            var result = await UploadFileAsync(path, credential, ctoken);
            // The file is deleted once UploadFileAsync returns, whatever status it returned.
            CleanupUploadFile(path);
            return result;
        }

        protected abstract Task<VideoUploadStatus> UploadFileAsync(string path, StudioVideoUploadCredential credential, CancellationToken ctoken);

        public void Cancel()
        {
            // The field is copied so the check and both calls use one instance. It is then
            // cleared, so a second Cancel skips the disposed source.
            var cts = uploadCTS;
            if (cts != null)
            {
                cts.Cancel();
                cts.Dispose();
                uploadCTS = null;
            }

            Cleanup();

            // Canceled is reported only after cleanup has run, so StatusUpdate handlers see the
            // state after file removal.
            UpdateStatus(VideoUploadStatus.Canceled, VideoUploadErrorReason.None);
        }

        public void Cleanup()
        {
            CleanupInternal();
            // Subclass cleanup runs first. A null or missing OutputPath makes File.Exists return
            // false, so no file is deleted.
            CleanupUploadFile(OutputPath);
        }

        protected abstract void CleanupInternal();

        /// <summary>
        /// A failed delete is logged and swallowed, so it does not throw to the caller.
        /// </summary>
        private void CleanupUploadFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
            }
        }
        #endregion

        #region Reason Handling

        /// <summary>
        /// None maps to an empty string. Any value without a case calls DebugAlert.Fail and falls
        /// back to the general error text.
        /// </summary>
        public static string ReasonToString(VideoUploadErrorReason reason)
        {
            switch (reason)
            {
                case VideoUploadErrorReason.None:
                    return string.Empty;
                case VideoUploadErrorReason.CouldNotOpenVideo:
                    return I18N.String(I18N.AcrpVideoErrorCouldNotOpen);
                case VideoUploadErrorReason.Credentials:
                    return I18N.String(I18N.AcrpVideoErrorCredentials);
                case VideoUploadErrorReason.General:
                    return I18N.String(I18N.AcrpVideoErrorGeneral);
                case VideoUploadErrorReason.InvalidAspectRatio:
                    return I18N.String(I18N.AcrpVideoErrorInvalidAspectRatio);
                case VideoUploadErrorReason.Transcoding:
                    return I18N.String(I18N.AcrpVideoErrorTranscoding);
                case VideoUploadErrorReason.Upload:
                    return I18N.String(I18N.AcrpVideoErrorUpload);
                default:
                    DebugAlert.Fail($"Unhandled VideoUploadErrorReason: {reason}");
                    return I18N.String(I18N.AcrpVideoErrorGeneral);
            }
        }
        #endregion
    }
}
