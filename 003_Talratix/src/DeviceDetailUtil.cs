/*
 * Runs device commands and turns device events into log entries. ExecuteCommandAsync validates a
 * command's parameters, records each filled-in value in the command history, sends the command
 * through the data broker and stores any result back on the holder. FromPvarsUpdateEvent turns a
 * system variable update into a log entry, returning null for anything it does not handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Talratix.Model;
using Talratix.ViewModel;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Threading.Tasks;

namespace Talratix {
	class DeviceDetailUtil {
		public static async Task<bool> ExecuteCommandAsync(CommandHolder holder, string deviceName, string ownerName, Cloud.DataBroker DataBroker, Cloud.DataBroker.OnErrorHandler errorHandler, DataModelLocal DataModel, CancellationToken ctoken) {
			// Example: device lamp, service svc and command cmd give lamp.svc.cmd, and parameter
			// level is recorded under lamp.svc.cmd.level.
			string prefix = deviceName + "." + holder.ServiceId + "." + holder.CommandId;
			var args = new Dictionary<string, object>();
			// Do command validation before sending it to device
			bool cmdValidationFailed = false;
			foreach (var p in holder.Params) {
				var paramDef = ((CommandDef.Param)p.Value.VariableDef.TypeDecorator);
				string argStr = null;
				if (p.Value.Value != null) {
					argStr = p.Value.Value.ToString();
				}
				// Null or empty values are left out of args. A missing required value flags its
				// parameter, and the loop goes on, so all missing parameters are marked in one
				// pass.
				if (string.IsNullOrEmpty(argStr)) {
					if (!paramDef.Optional) {
						p.Value.ErrorMessage = I18N.String(I18N.SplPrameterRequiredError);
						cmdValidationFailed = true;
					}
				} else {
					args.Add(p.Key, p.Value.Value);
					// History is written for each filled parameter even if another parameter fails
					// validation.
					DataModel.ActionInsertCommandHistoryItem(prefix + "." + p.Key, p.Value.Value);
				}
			}
			if (!cmdValidationFailed) {
				var outResp = await DataBroker.ExecDeviceCommandAsync(deviceName, ownerName, holder.ServiceId, holder.CommandId, args, errorHandler, ctoken);
				// The holder's Result is set only when the call succeeded and the reply carries a
				// non-empty result.
				if (outResp.Succeeded && !Util.IsNullOrEmpty(outResp.Data) && !Util.IsNullOrEmpty(outResp.Data["result"])) {
					holder.Result.Value = outResp.Data["result"].ToObject<object>();
				}
				return outResp.Succeeded;
			} else {
				return false;
			}
		}

		public static LogEventHolder FromPvarsUpdateEvent(EventMessage e, bool prefixWithSource) {
			try {
				// A missing field throws inside the try, and the event then yields null after
				// logging.
				if (e.data["type"].ToString() != "pVarUpdated" && e.data["type"].ToString() != "bridgeVarUpdated") {
					return null;
				}

				LogEventHolder retval = null;
				var evalue = (JObject)e.data["value"];
				string pVar = (string)e.data["pVar"];
				if ((string)e.data["service"] == "$system") {
					if ("debug" == pVar) {
						string msg = evalue["msg"].ToString();
						retval = new LogEventHolder {
							Text = prefixWithSource ? "[" + e.src + "]: " + msg : msg,
							CloudTime = evalue["timestamp"].ToObject<long>(),
							Message = e
						};
						retval.SetLevel(evalue["level"].ToString());
					} else if ("adapterError" == pVar) {
						string errortype = (string)evalue["errorType"];
						string details = (string)evalue["details"];

						if (string.IsNullOrEmpty(details)) {
							details = Util.GetDefaultAdapterErrorMessage(errortype);
						}

						retval = new LogEventHolder {
							Text = prefixWithSource ? "[" + e.src + "]: " + details : details,
							Level = LogEventHolder.LevelType.Error,
							CloudTime = Util.ConvertToCloudTime(DateTime.Now),
							Message = e
						};
					}
				}
				return retval;
			} catch (Exception ex) {
				Util.LogEx(ex);
			}
			return null;
		}
	}
}
