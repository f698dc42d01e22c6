/*
 * Adds text-file upload on top of image receiving: the stream is uploaded as a blob and, if the
 * upload succeeds, recorded as a text attachment with the returned URL, up to a fixed cap.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Threading;
using Talratix.Cloud;
using Talratix.Model;
using Serilog;
using System.IO;

namespace Talratix.ViewModel {

	// Is able to receive a text file (like rules or txt files)
	// Receives image (found in ImageReceiver)
	abstract class FileReceiver : ImageReceiver {

		protected const int MAX_TEXT_FILE_COUNT = 25;

		public abstract ObservableCollection<Attachment> SelectedTextFiles { get; }

		public virtual async Task<bool> AddTextFileAsync(string fileName, Stream fileTextstream, CancellationToken ctoken) {
			var uploadResult = await DataBroker.UploadBlobAsync(fileTextstream, DefaultErrorHandler, ctoken);
			if (uploadResult.Succeeded) {
				var data = uploadResult.Data;
				// The cap is checked after the upload, so a 26th file is uploaded but not
				// attached, and the method returns false.
				if (SelectedTextFiles.Count < MAX_TEXT_FILE_COUNT) {
					SelectedTextFiles.Add(new Attachment(fileName, "text", data.Url));
					return true;
				}
			}
			return false;
		}
	}
}
