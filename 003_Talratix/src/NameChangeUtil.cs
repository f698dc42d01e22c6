using System;
using System.Collections.Generic;
using System.Linq;

namespace Talratix
{
    /// <summary>
    /// Reads the cloud's name-check codes and turns the resulting errors into the alert text.
    /// </summary>
    static class NameChangeUtil
    {
        /// <summary>
        /// Codes are the NameChangeError names (any case); unknown codes are skipped.
        /// </summary>
        public static List<NameChangeError> GetErrorList(List<string> codes)
        {
            var errors = new List<NameChangeError>();
            foreach (var code in codes ?? new List<string>())
            {
                if (Enum.TryParse(code, true, out NameChangeError error) && !errors.Contains(error))
                    errors.Add(error);
            }
            return errors;
        }

        /// <summary>
        /// Item1: the rename may go ahead (no errors, or only ones that can be forced). Item2: one
        /// line per error. A soft device that is shared gets its own wording.
        /// </summary>
        public static Tuple<bool, string> GetAlertContent(List<NameChangeError> errors, string newName, string oldName, bool isSoftDevice = true)
        {
            var lines = new List<string>();
            foreach (var error in errors)
            {
                switch (error)
                {
                    case NameChangeError.AppInUse: lines.Add(I18N.Format(I18N.CommonNameChangeErrorAppInUse, oldName, newName)); break;
                    case NameChangeError.DeviceInUse: lines.Add(I18N.Format(I18N.CommonNameChangeErrorDeviceInUse, oldName, newName)); break;
                    case NameChangeError.Shared:
                        lines.Add(I18N.Format(isSoftDevice ? I18N.CommonSoftDeviceNameChangeErrorShared : I18N.CommonNameChangeErrorShared, oldName, newName));
                        break;
                    case NameChangeError.Published: lines.Add(I18N.Format(I18N.CommonNameChangeErrorPublished, oldName, newName)); break;
                    case NameChangeError.NameInUse: lines.Add(I18N.Format(I18N.CommonNameChangeErrorNameInUse, newName)); break;
                    case NameChangeError.LinkNameConflict: lines.Add(I18N.Format(I18N.CommonNameChangeErrorLinkNameConflict, newName)); break;
                }
            }
            bool canChange = errors.All(e => e == NameChangeError.AppInUse || e == NameChangeError.DeviceInUse || e == NameChangeError.Shared);
            return new Tuple<bool, string>(canChange, string.Join("\n", lines));
        }
    }
}
