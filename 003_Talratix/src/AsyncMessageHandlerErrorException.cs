/*
 * Carries the details of a failed asynchronous request: a reason plus an error name, message and
 * optional status code. It is built from a server JSON reply, from explicit strings, or by
 * wrapping an unexpected exception. ToString and JsonString add the raw JSON when it was kept.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Talratix {
	class AsyncMessageHandlerErrorException : Exception {
		public JObject Json { get; private set; }
		public string ErrorName { get; private set; }
		public string ErrorMessage { get; private set; }
		public int? StatusCode { get; }
		public AsyncErrorReason Reason { get; private set; }

		public AsyncMessageHandlerErrorException(AsyncErrorReason reason, JObject msg) {
			Reason = reason;
			Json = msg;
			// The error fields stay null when the reply has no data.error object, and StatusCode
			// stays null when statusCode is absent.
			if (msg["data"] != null && msg["data"]["error"] != null) {
				ErrorName = (string) msg["data"]["error"]["name"];
				ErrorMessage = (string) msg["data"]["error"]["message"];
				StatusCode = (int?) msg["data"]["error"]["statusCode"];
			}
		}

		public AsyncMessageHandlerErrorException(AsyncErrorReason reason, string name, string msg) {
			Reason = reason;
			ErrorName = name;
			ErrorMessage = msg;
		}

		public AsyncMessageHandlerErrorException(Exception ex) : base(ex.Message, ex) {
			Reason = AsyncErrorReason.Unexpected;
			ErrorName = "Unexpected Exception";
			ErrorMessage = "";
		}

		public override string ToString() {
			if(Json != null) {
				return base.ToString()+"\n"+Util.AsJson(Json);
			}
			return base.ToString();
		}

		public string JsonString() {
			if (Json == null) {
				return "";
			}
			return Util.AsJson(Json);
		}
	}
}
