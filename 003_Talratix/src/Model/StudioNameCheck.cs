/*
 * Reads a name-check reply whose "errors" array lists string codes, and sets one flag for each
 * known code. NameOk is true only when none of the five flags is set. GetErrorList maps the set
 * flags to NameChangeError values.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model {
    class StudioNameCheck {
        public const string ErrorsKey = "errors";
        public const string ErrorPublished = "published";
        public const string ErrorAppInUse = "appInUse";
        public const string ErrorDeviceInUse = "deviceInUse";
        public const string ErrorShared = "shared";
        public const string ErrorNameInUse = "nameInUse";

        public bool NameOk {
            get => !IsPublished && !IsAppInUse && !IsDeviceInUse && !IsShared && !IsNameInUse;
        }
        public bool IsPublished { get; }
        public bool IsAppInUse { get; }
        public bool IsDeviceInUse { get; }
        public bool IsShared { get; }
        public bool IsNameInUse { get; }
        public StudioNameCheck(JObject json) {
            // When "errors" is missing, every flag stays false and NameOk is true. Unknown codes
            // match no case and are ignored, and a duplicate code just sets the same flag again.
            // For example, ["shared","nameInUse"] sets IsShared and IsNameInUse, which makes
            // NameOk false.
            if (json[ErrorsKey] != null) {
                foreach (string errorString in (JArray)json[ErrorsKey]) {
                    switch (errorString) {
                        case ErrorPublished:
                            IsPublished = true;
                            break;
                        case ErrorAppInUse:
                            IsAppInUse = true;
                            break;
                        case ErrorDeviceInUse:
                            IsDeviceInUse = true;
                            break;
                        case ErrorShared:
                            IsShared = true;
                            break;
                        case ErrorNameInUse:
                            IsNameInUse = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The order follows the fixed checks below, not the JSON array. For example,
        /// ["nameInUse","published"] yields Published first and then NameInUse.
        /// </summary>
        public List<NameChangeError> GetErrorList() {
            var errs = new List<NameChangeError>();
            if (IsPublished) {
                errs.Add(NameChangeError.Published);
            }
            if (IsAppInUse) {
                errs.Add(NameChangeError.AppInUse);
            }
            if (IsDeviceInUse) {
                errs.Add(NameChangeError.DeviceInUse);
            }
            if (IsShared) {
                errs.Add(NameChangeError.Shared);
            }
            if (IsNameInUse) {
                errs.Add(NameChangeError.NameInUse);
            }
            return errs;
        }
    }
}
