using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Transfer;
using Android.Content;
using Android.Media;
using Com.Talratix.Androidtranscoder;
using Talratix.Model;

namespace Talratix.Droid.Common.Video
{
    /// <summary>
    /// One video upload on Android: the picked video is read for its size, transcoded into the
    /// cache folder and the result put into the upload bucket with the credential the cloud gave.
    /// </summary>
    internal class AndroidVideoUpload : VideoUpload
    {
        private readonly Context _context;
        private readonly Android.Net.Uri _input;
        private Java.Util.Concurrent.IFuture _transcoding;

        public AndroidVideoUpload(Context context, string dAppName, long id, Android.Net.Uri input) : base(dAppName, id)
        {
            _context = context;
            _input = input;
            OutputPath = Path.Combine(context.CacheDir.AbsolutePath, $"video-upload-{id}.mp4");
        }

        protected override Task<VideoUploadPrepareResult> PrepareOutputAsync(CancellationToken ctoken)
        {
            var retriever = new MediaMetadataRetriever();
            try
            {
                retriever.SetDataSource(_context, _input);
                var width = uint.Parse(retriever.ExtractMetadata(MetadataKey.VideoWidth));
                var height = uint.Parse(retriever.ExtractMetadata(MetadataKey.VideoHeight));
                int.TryParse(retriever.ExtractMetadata(MetadataKey.VideoRotation), out var rotation);

                // The output fits 1280x720 (720x1280 upright) keeping the aspect ratio; smaller
                // videos keep their size.
                var landscape = width >= height;
                var scale = Math.Min(1.0, Math.Min(
                    (double) (landscape ? MaxOutputWidth : MaxOutputHeight) / width,
                    (double) (landscape ? MaxOutputHeight : MaxOutputWidth) / height));
                return Task.FromResult(new VideoUploadPrepareResult((uint) (width * scale), (uint) (height * scale), rotation));
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                return Task.FromResult(new VideoUploadPrepareResult(VideoUploadErrorReason.CouldNotOpenVideo));
            }
            finally
            {
                retriever.Release();
            }
        }

        /// <summary>
        /// Starts the transcoder and returns whether it started; the upload follows when it
        /// completes, and a later failure sets the status.
        /// </summary>
        protected override Task<bool> TranscodeAsync()
        {
            try
            {
                var descriptor = _context.ContentResolver.OpenFileDescriptor(_input, "r");
                var listener = new TranscodeListener(this, descriptor, uploadCTS.Token);
                _transcoding = MediaTranscoder.Instance.TranscodeVideo(descriptor.FileDescriptor, OutputPath, listener);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                return Task.FromResult(false);
            }
        }

        private async Task UploadTranscodedAsync(CancellationToken ctoken)
        {
            var status = await UploadAsync(OutputPath, ctoken);
            UpdateStatus(status, status == VideoUploadStatus.Failed ? VideoUploadErrorReason.Upload : VideoUploadErrorReason.None);
        }

        protected override async Task<VideoUploadStatus> UploadFileAsync(string path, StudioVideoUploadCredential credential, CancellationToken ctoken)
        {
            try
            {
                var credentials = new SessionAWSCredentials(credential.AccessKeyId, credential.SecretAccessKey, credential.SessionToken);
                var config = ClientDefaults.VideoUploadStorageUri == null
                    ? new AmazonS3Config { RegionEndpoint = RegionEndpoint.USEast1 }
                    : new AmazonS3Config { ServiceURL = ClientDefaults.VideoUploadStorageUri, ForcePathStyle = true };
                using (var client = new AmazonS3Client(credentials, config))
                {
                    var transfer = new TransferUtility(client);
                    var request = new TransferUtilityUploadRequest
                    {
                        BucketName = credential.S3BucketName,
                        Key = credential.UploadLocation,
                        FilePath = path,
                    };
                    request.UploadProgressEvent += (sender, args) =>
                    {
                        Progress = args.PercentDone / 100.0;
                        ProgressUpdate?.Invoke(this);
                    };
                    await transfer.UploadAsync(request, ctoken);
                }

                return VideoUploadStatus.Completed;
            }
            catch (OperationCanceledException)
            {
                return VideoUploadStatus.Canceled;
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                return VideoUploadStatus.Failed;
            }
        }

        protected override void CleanupInternal()
        {
            // A cancelled upload stops its transcoding too; the listener then hears Canceled.
            _transcoding?.Cancel(true);
        }

        private sealed class TranscodeListener : Java.Lang.Object, MediaTranscoder.IListener
        {
            private readonly AndroidVideoUpload _upload;
            private readonly IDisposable _descriptor;
            private readonly CancellationToken _ctoken;

            public TranscodeListener(AndroidVideoUpload upload, IDisposable descriptor, CancellationToken ctoken)
            {
                _upload = upload;
                _descriptor = descriptor;
                _ctoken = ctoken;
            }

            public void OnTranscodeCanceled()
            {
                _descriptor.Dispose();
            }

            public void OnTranscodeCompleted()
            {
                _descriptor.Dispose();
                _upload.UploadTranscodedAsync(_ctoken).FireAndForget();
            }

            public void OnTranscodeFailed(Java.Lang.Exception p0)
            {
                _descriptor.Dispose();
                _upload.UpdateStatus(VideoUploadStatus.Failed, VideoUploadErrorReason.Transcoding);
            }

            public void OnTranscodeProgress(double p0)
            {
            }
        }
    }
}
