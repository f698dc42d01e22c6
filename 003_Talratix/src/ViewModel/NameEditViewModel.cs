/*
 * Base for editing a name: holds the edited text, its validity and its error text, and exposes a
 * validator and a whitespace normalizer as delegates for the view. Saving is left to subclasses
 * and runs only when the name is valid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Talratix.Model;
using Talratix.Cloud;

namespace Talratix.ViewModel {
	internal abstract class NameEditViewModel : ConnectedViewModel {
		private string editedName;
		public string EditedName {
			get { return editedName; }
			set {
				editedName = value;
				OnPropertyChanged(nameof(EditedName));
			}
		}
		private string nameEditErrorText;
		public string NameEditErrorText {
			get { return nameEditErrorText; }
			set {
				nameEditErrorText = value;
				OnPropertyChanged(nameof(NameEditErrorText));
			}
		}

		private bool editedNameIsValid = true;
		public bool EditedNameIsValid {
			get { return editedNameIsValid; }
			set {
				editedNameIsValid = value;
				OnPropertyChanged("EditedNameIsValid");
			}
		}
		public Action<string> EditedNameValidator {
			get { return ValidateEditedName; }
		}

		public Func<string, int> EditedNameNormalizer {
			get { return Normalize; }
		}

		public abstract void ValidateEditedName(string token);

		public abstract string Name { get; protected set; }
		public string OwnerName { get; protected set; }

		private bool hasBeenNormalized;
		public bool HasBeenNormalized {
			get { return hasBeenNormalized; }
			set {
				hasBeenNormalized = value;
				OnPropertyChanged(nameof(HasBeenNormalized));
			}
		}

		public async Task<AsyncResult<List<NameChangeError>>> SaveEditedNameAsync(bool force, CancellationToken ctoken) {
			if (EditedNameIsValid) {
				// The normalized flag is cleared before the subclass saves.
				HasBeenNormalized = false;
				return await SaveNameInternal(force, ctoken);
			} else {
				// An invalid name gives a failed result with null data and an empty message,
				// without calling the subclass.
				return new AsyncResult<List<NameChangeError>>(null, false, "");
			}
		}

		protected abstract Task<AsyncResult<List<NameChangeError>>> SaveNameInternal(bool force, CancellationToken ctoken);

		/// <summary>
		/// Returns how many characters normalization removed; for example, a 10-character input
		/// normalized to 8 characters returns 2. Null or empty text returns 0 and leaves EditedName
		/// untouched.
		/// </summary>
		private int Normalize(string text) {
			if (string.IsNullOrEmpty(text)) {
				return 0;  // no issues
			}
			var normalized = Validation.NormalizeWhitespace(text);
			if (normalized != text) {
				HasBeenNormalized = true;
			}
			EditedName = normalized;
			return text.Length - normalized.Length;
		}
	}
}
