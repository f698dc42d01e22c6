/*
 * Bundles what a studio device's public-info editor needs: the name holder, protocol id, flags,
 * public info, version data and a public-info hash. The three constructors differ in where the
 * hash comes from and whether version data is set. PublicInfo is the only property that can be
 * reassigned after construction.
 */
using Talratix.Model;
using System;
using System.Collections.Generic;

namespace Talratix.ViewModel
{
	class StudioDevicePublicInfoArgs
	{
		public StudioNameHolder NameHolder { get; }
		public string ProtocolId { get; }
		public bool HasPublicVersion { get; }
		public bool CanEditName { get; }
		public StudioSoftDevicePublicInfo PublicInfo { get; set; }
		public string LatestPublicVersion { get; }
		public HashSet<SemVersion> UsedVersionNumbers { get; }
		public string PublicInfoHash { get; }


		public StudioDevicePublicInfoArgs(StudioNameHolder name, string protocolId, bool hasPublicVersion, bool canEditName, StudioSoftDevicePublicInfo publicInfo, string latestPublicVersion, HashSet<SemVersion> usedVersionNumbers)
		{
			NameHolder = name;
			ProtocolId = protocolId;
			HasPublicVersion = hasPublicVersion;
			CanEditName = canEditName;
			PublicInfo = publicInfo;
			LatestPublicVersion = latestPublicVersion;
			UsedVersionNumbers = usedVersionNumbers;

			// The result is dereferenced without a check, so the name must resolve to an existing
			// device in AppContext.DataModel.
			var device = AppContext.DataModel.GetStudioSoftDevice(name.Name);
			PublicInfoHash = device.PublicInfoHashCode;
		}

		//no device
		public StudioDevicePublicInfoArgs(StudioNameHolder name, string protocolId, bool hasPublicVersion, bool canEditName, StudioSoftDevicePublicInfo publicInfo, string latestPublicVersion, HashSet<SemVersion> usedVersionNumbers, string hashCode)
		{
			NameHolder = name;
			ProtocolId = protocolId;
			HasPublicVersion = hasPublicVersion;
			CanEditName = canEditName;
			PublicInfo = publicInfo;
			LatestPublicVersion = latestPublicVersion;
			UsedVersionNumbers = usedVersionNumbers;

			// The caller supplies the hash, so no device lookup is made.
			PublicInfoHash = hashCode;
		}

		//for vendor studio
		public StudioDevicePublicInfoArgs(StudioNameHolder name, string protocolId, bool hasPublicVersion, bool canEditName, StudioSoftDevicePublicInfo publicInfo)
		{
			NameHolder = name;
			ProtocolId = protocolId;
			HasPublicVersion = hasPublicVersion;
			CanEditName = canEditName;
			PublicInfo = publicInfo;
			// Callers must handle a null LatestPublicVersion and UsedVersionNumbers for this case.
			LatestPublicVersion = null;
			UsedVersionNumbers = null;

			var device = AppContext.DataModel.GetStudioSoftDevice(name.Name);
			//device might be null from a race condition in destroying the device controller.
			if (null != device)
			{
				// When no device is found, PublicInfoHash is left null.
				PublicInfoHash = device.PublicInfoHashCode;
			}
		}
	}
}
