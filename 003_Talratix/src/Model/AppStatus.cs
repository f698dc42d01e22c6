/*
 * Four app run states: starting, started, stopping and stopped.
 */
using System;
using Talratix.Cloud;
using Newtonsoft.Json.Linq;
using SdeAppDef = Talratix.SwaggerV2.Model.SdeAppDef;
using Version = Talratix.SwaggerV2.Model.Version;

namespace Talratix.Model
{
	internal enum AppStatus
	{
		Starting,
		Started,
		Stopping,
		Stopped
	}
}
