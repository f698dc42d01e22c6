/*
 * Android UI helpers shared by the app's screens: picker intents, image loading, bitmap scaling
 * and rotation, dp conversion, column counts, HTML parsing, compat colors, keyboard control and
 * navigation to device discovery or the update page. The image path runs as follows.
 * TryGetImageStream opens a content or file URI and reads its size. Above 1 MiB, and when
 * compression is on, it calls ShrinkImage, which passes a scale factor to ResizeImage. It then
 * reads the EXIF angle with GetImageOrientation, applies it with RotateImageUpright and re-encodes
 * the result as JPEG in memory. InputFilterMinMax is a separate numeric input filter for text
 * fields.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Talratix.Droid.Fragments.DeviceDiscovery;
using Talratix.Droid.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Talratix.Droid.Fragments.Common.Abstract;
using Debug = System.Diagnostics.Debug;

namespace Talratix.Droid.Utils
{
    /// <summary>
    /// Android input filter that keeps a text field holding a number. Returning null accepts the
    /// edit as typed, and returning an empty string drops the typed characters. The Integer type
    /// rejects every decimal point.
    /// </summary>
    internal class InputFilterMinMax : Java.Lang.Object, IInputFilter
    {
        public enum NumberInputFIlterType
        {
            Integer,
            Number
        }

        private readonly NumberInputFIlterType _type;

        public double? Min { get; set; }
        public double? Max { get; set; }

        public InputFilterMinMax(NumberInputFIlterType type)
        {
            _type = type;
        }

        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            //This prevents the empty string error
            if (source.ToString() == string.Empty)
                return null;

            //We will use this to create our new number, as a string
            string newVal = (dest.ToString().Substring(0, dstart) + dest.ToString().Substring(dend));
            // newVal is the text the field would hold after the edit: dest with the replaced range
            // dstart..dend removed and source inserted at dstart. Example: dest "12", dstart 1,
            // dend 1, source "5" gives "152".
            newVal = newVal.Substring(0, dstart) + source.ToString() + newVal.Substring(dstart);

            //Typing '.', first character is "."
            //Second condition, we only want a single dot in this field, so if we find another one, we return an empty string
            if (source.ToString() == "." && _type == NumberInputFIlterType.Integer)
                return new Java.Lang.String(string.Empty);

            // A second decimal point is rejected because dest already contains one.
            if (source.ToString() == "." && dest.ToString().Contains("."))
                return new Java.Lang.String(string.Empty);

            // A minus sign is rejected when Min is zero or positive. When Min is null, the
            // comparison is false and the sign moves on to the next checks.
            if (source.ToString() == "-" && Min >= 0)
                return new Java.Lang.String(string.Empty);

            //We also don't want to accept more than one "-", so we filter it out if the new input has a "-" and we already have one
            if (source.ToString() == "-" && start == 0 && !dest.ToString().Contains("-"))
                return null; //Don't filter out

            //If we still have a "-" in our new value, we just skip it, since we won't filter out that value later on
            if (newVal == "-.")
                return null;

            //This fails if we input a "-", or a "."
            try
            {
                // double.Parse uses the current culture's number format. The edit is accepted only
                // when it parses and passes IsInRange; every other path falls through to the
                // rejection below.
                var input = double.Parse(newVal);

                if (IsInRange(Min, Max, input))
                    return null;
            }
            catch (System.FormatException)
            { }
            //What ever happens, don't accept the value
            return new Java.Lang.String(string.Empty);
        }

        /// <summary>
        /// Only the upper bound is compared here. With max 10, the value 10 passes and 10.5 fails.
        /// A null max accepts any value.
        /// </summary>
        private static bool IsInRange(double? min, double? max, double value)
        {
            if (max != null)
                return value <= (double)max;

            return true;
        }
    }

    internal static class UiUtil
    {
        public const int PICK_IMAGE_REQUEST = 1154; // arbitrary number, looks unused by Android
        public const int PICK_IMAGES_REQUEST = 1155; // arbitrary number, looks unused by Android
        public const int PICK_VIDEO_REQUEST = 1156;

        /// <summary>
        /// Applies LeadingMarginSpan.Standard over the whole text. The first line is indented by
        /// marginFirstLine pixels and every wrapped line by marginNextLines pixels.
        /// </summary>
        public static SpannableString CreateIndentedText(string text, int marginFirstLine, int marginNextLines)
        {
            var result = new SpannableString(text);
            result.SetSpan(new LeadingMarginSpanStandard(marginFirstLine, marginNextLines), 0, text.Length, SpanTypes.ExclusiveExclusive);
            return result;
        }

        public static Intent GetImageIntent(bool allowMultiple = false)
        {
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("image/*");
            var supportMimeTypes = new[] { "image/jpeg", "image/png" };
            intent.PutExtra(Intent.ExtraMimeTypes, supportMimeTypes);
            intent.PutExtra(Intent.ExtraAllowMultiple, allowMultiple);
            intent.AddCategory(Intent.CategoryOpenable);
            return Intent.CreateChooser(intent, I18N.String(allowMultiple ? I18N.CommonMultipleImagePickerTitle : I18N.CommonImagePickerTitle));
        }

        public static Intent GetVideoIntent()
        {
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("video/*");
            // The accepted video types come from VideoUpload's list, and multiple selection is
            // always off for videos.
            var supportMimeTypes = VideoUpload.SupportedVideoMimeTypes.ToArray();
            intent.PutExtra(Intent.ExtraMimeTypes, supportMimeTypes);
            intent.PutExtra(Intent.ExtraAllowMultiple, false);
            intent.AddCategory(Intent.CategoryOpenable);
            return Intent.CreateChooser(intent, I18N.String(I18N.CommonVideoPickerTitle));
        }

        /// <summary>
        /// Queries the media DATA column for the URI and returns its value from the first row.
        /// Returns null when the query yields no cursor.
        /// </summary>
        private static string GetPathToImage(Android.Net.Uri uri, Android.Content.Context context)
        {
            string path = null;
            String[] projection = new[] { MediaStore.Images.Media.InterfaceConsts.Data };

            using (ICursor cursor = context.ContentResolver.Query(uri, projection, null, null, null))
            {
                if (cursor != null)
                {
                    int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                    cursor.MoveToFirst();
                    path = cursor.GetString(columnIndex);
                }
            }

            return path;
        }

        /// <summary>
        /// This takes a uri from a content provider or a file and opens it as a stream. Images
        /// larger than 1MB are scaled down, rotated upright and re-encoded as jpeg.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="imageUri">The uri for a piece of image data in a content provider</param>
        /// <param name="compress"></param>
        /// <returns>A stream with the image bytes, or null if the image could not be read</returns>
        public static async Task<Stream> TryGetImageStream(Context context, Android.Net.Uri imageUri, bool compress = true)
        {
            // Any exception raised while opening, measuring, decoding or encoding is logged, and
            // the method returns null instead of throwing.
            try
            {
                long length;
                Stream imageStream;
                switch (imageUri.Scheme)
                {
                    // For content URIs, the bytes are read through the ContentResolver. The size
                    // comes from the OpenableColumns.Size column of the first row of a separate
                    // query on the same URI.
                    case "content":
                        var resolver = context.ContentResolver;
                        imageStream = resolver.OpenInputStream(imageUri);
                        var returnCursor = resolver.Query(imageUri, null, null, null, null);
                        returnCursor.MoveToFirst();
                        length = returnCursor.GetLong(returnCursor.GetColumnIndex(OpenableColumns.Size));
                        break;
                    case "file":
                        // For file URIs, the path is opened directly and the size is the file's
                        // length.
                        imageStream = new FileStream(imageUri.Path, FileMode.Open);
                        length = imageStream.Length;
                        break;
                    default:
                        Serilog.Log.Error(new ArgumentException("Unknown scheme"), "Unknown Scheme");
                        return null;
                }

                // The threshold is 1 MiB (1,048,576 bytes). With compress set to false, the image
                // is returned untouched whatever its size.
                if (compress && length > 1024 * 1024)
                {
                    // ShrinkImage decodes the whole stream, so the source stream can be disposed
                    // only after this call returns.
                    var resizedImage = ShrinkImage(imageStream, length, 1024 * 1024);

                    imageStream.Dispose();

                    // The EXIF angle is read by reopening the URI through the ContentResolver.
                    // Rotation is applied after resizing, so it works on the smaller bitmap.
                    var rotatedImage = RotateImageUpright(context, resizedImage, GetImageOrientation(context, imageUri));

                    MemoryStream outStream = new MemoryStream();
                    // The bitmap is re-encoded as JPEG at quality 95 into memory. Both bitmaps are
                    // recycled only after the encode has finished.
                    await rotatedImage.CompressAsync(Bitmap.CompressFormat.Jpeg, 95, outStream);
                    resizedImage.Recycle();
                    rotatedImage.Recycle();
                    // The stream is rewound so the caller reads the encoded bytes from the start.
                    outStream.Position = 0;
                    return outStream;
                }

                // The image is too small already, we don't need to do anything
                if (!imageStream.CanSeek)
                {
                    // A stream that cannot seek is copied into memory, so the caller always gets a
                    // seekable stream positioned at 0.
                    var memstream = new MemoryStream();
                    imageStream.CopyTo(memstream);
                    imageStream.Dispose();
                    memstream.Position = 0;
                    return memstream;
                }

                // A seekable source stream is handed back as is; the caller then owns it and must
                // dispose it.
                return imageStream;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "The image could not be added because of invalid image format or inaccessible file");
                return null;
            }
        }

        /// <summary>
        /// Downloads the bytes and decodes them into a bitmap. Returns null when the download is
        /// empty or when BitmapFactory cannot decode the data. Download errors propagate to the
        /// caller.
        /// </summary>
        public static async Task<Bitmap> GetBitmapFromUrl(string url)
        {
            Bitmap imageBitmap = null;

            using (var webClient = new WebClient())
            {
                var imageBytes = await webClient.DownloadDataTaskAsync(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }

        public static float DpToPixels(Context context, int dpValue)
        {
            // Converts dp to pixels using the display density. Example: 16 dp at density 2.0 gives
            // 32 px.
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, dpValue, context.Resources.DisplayMetrics);
        }

        public static Bitmap ShrinkImage(Stream imageStream, double currentFileSize, double maxDesiredFileSize)
        {
            // Each side is scaled by the square root of the size ratio, so the pixel count shrinks
            // by the full ratio. Example: 4 MiB down to 1 MiB gives sqrt(0.25) = 0.5, halving both
            // width and height.
            var scaleRatio = Math.Sqrt(maxDesiredFileSize / currentFileSize);
            return ResizeImage(imageStream, scaleRatio);
        }

        public static Bitmap ResizeImage(Stream imageStream, double scaleRatio)
        {
            //This creates the bitmap for us to manipulate
            var bitmap = BitmapFactory.DecodeStream(imageStream);
            var newHeight = bitmap.Height * scaleRatio;
            var newWidth = bitmap.Width * scaleRatio;

            // New dimensions are truncated to int, and filtering is on for a smoother result.
            // Example: 4000x3000 at ratio 0.5 becomes 2000x1500. The decoded original is recycled
            // once the scaled copy exists.
            var scaledBitmap = Bitmap.CreateScaledBitmap(bitmap, (int)newWidth, (int)newHeight, true);
            bitmap.Recycle();

            return scaledBitmap;
        }

        public static Bitmap RotateImageUpright(Context context, Bitmap image, int orientation)
        {
            // A positive angle produces a new bitmap rotated clockwise by that many degrees. For
            // zero, the input bitmap itself is returned.
            if (orientation > 0)
            {
                Matrix rotateMatrix = new Matrix();
                rotateMatrix.PostRotate(orientation);
                image = Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, rotateMatrix, true);
            }


            return image;

        }

        private static int GetImageOrientation(Context context, Android.Net.Uri photoUri)
        {
            var stream = context.ContentResolver.OpenInputStream(photoUri);

            var exif = new ExifInterface(stream);
            // Maps the EXIF orientation tag to degrees. Any other value, including the default
            // used when the tag is missing, falls through to 0, meaning no rotation.
            switch ((Android.Media.Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, 100))
            {
                case Android.Media.Orientation.Rotate90:
                    return 90;
                case Android.Media.Orientation.Rotate180:
                    return 180;
                case Android.Media.Orientation.Rotate270:
                    return 270;
            }

            return 0;
        }

        public static void ShowSoftKeyboard(Context context, View view)
        {
            (context?.GetSystemService(Context.InputMethodService) as InputMethodManager)?.ShowSoftInput(view, ShowFlags.Implicit);
        }

        public static void HideSoftKeyboard(Context context, Android.OS.IBinder windowToken)
        {
            (context?.GetSystemService(Context.InputMethodService) as InputMethodManager)?.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
        }

        public static int CalculateNumberOfColumns(Context context, int objectWidthDp, double areaWidthDp = 0)
        {
            // An areaWidthDp of 0 means "use the full screen width in dp". Example: 1080 px at
            // density 2.625 is about 411.4 dp, and with 100 dp objects that truncates to 4
            // columns.
            if (areaWidthDp == 0)
            {
                var displayMetrics = context.Resources.DisplayMetrics;
                areaWidthDp = displayMetrics.WidthPixels / displayMetrics.Density;
            }

            return (int)(areaWidthDp / objectWidthDp);
        }

        public static int CalculateNumberOfColumns(Context context, View objectView, View containerView)
        {
            // Divides the current pixel widths as integers, so both views must already be laid
            // out. An object width of 0 throws DivideByZeroException.
            return containerView.Width / objectView.Width;
        }

        public static ISpanned FromHtml(string text, FromHtmlOptions flags = FromHtmlOptions.ModeLegacy)
        {
            // From API 24 the overload that takes flags is used. On older versions the
            // single-argument call is used and flags are ignored.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N /* Android 24 */)
            {
                return Html.FromHtml(text, flags);
            }
            else
            {
                return Html.FromHtml(text);
            }
        }

        public static Color GetCompatColor(this Context context, int resourceId)
        {
            // Extension method that wraps the ARGB int returned by ContextCompat in a Color.
            return new Color(Android.Support.V4.Content.ContextCompat.GetColor(context, resourceId));
        }

        public static Android.Content.Res.ColorStateList GetCompatColorStateList(this Context context, int resourceId)
        {
            var csl = Android.Support.V4.Content.ContextCompat.GetColorStateList(context, resourceId);
            // When ContextCompat returns no state list, a single-color list built from the same
            // resource id is used instead.
            return csl ?? Android.Content.Res.ColorStateList.ValueOf(context.GetCompatColor(resourceId));
        }

        public static void StartDeviceDiscovery(Context context, IFragmentController fragmentController, string deviceName, string releaseStatus, DdiScanSource source)
        {
            // Creates the discovery start fragment and launches it through the controller, using
            // the fragment's type name as its tag.
            DeviceDiscoveryStartFragment frag = DeviceDiscoveryStartFragment.NewInstance(deviceName, releaseStatus, source);
            fragmentController.LaunchFragment(frag, nameof(DeviceDiscoveryStartFragment));
        }

        /// <summary>
        /// Launch the app update UI, redirect to store or browser.
        /// </summary>
        public static void DownloadAppUpdate(Context context)
        {
            // Sideloaded builds open the download web page in a browser. Store builds open this
            // app's own package listing through GooglePlayUtils.
            if (BuildNumber.IsSideLoad)
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse("https://www.dalvadex.com/download"));
                context.StartActivity(intent);
            }
            else
            {
                GooglePlayUtils.OpenAppInPlayStore(context, context.PackageName);
            }
        }
    }
}
