/*
 * Turns JSON objects from the cloud into models of home apps, devices, studio items and blobs,
 * each read once in its constructor through helper lookups such as StringOrEmpty and LongOrZero.
 * HomeApp and HomeDevice map status and health strings onto enums, and they log and substitute a
 * fallback value when a string is not recognised. They also parse nested owner, author,
 * contributor, studio and device-link objects when these are present. Both expose SortTime and
 * SortOrder, which depend on whether the current user owns the item, and HomeApp also orders
 * itself through CompareTo. HomeDevice adds link-matching helpers that compare names without case
 * and owners exactly. Apart from the settable local time, auto-added flag and icons, values are
 * fixed after construction.
 */
namespace Talratix.Model {
  using System;
  using AppContext = Talratix.AppContext;
  using System.Collections.Generic;
  using Newtonsoft.Json.Linq;
  using Serilog;

  internal class StudioHomeApp {
    private const string UpdatedAtKey = "updatedAt";
    private const string IsPublishedKey = "isPublished";
    private const string HasChangesKey = "hasChanges";

    public long UpdatedAt { get; }
    public bool IsPublished { get; }
    public bool HasChanges { get; }

    public StudioHomeApp(JObject data) {
      // Missing flags read as false. HomeApp.CompareTo uses this UpdatedAt to order studio apps
      // among themselves.
      UpdatedAt = data.LongOrZero(UpdatedAtKey);
      IsPublished = data.BoolOrDefault(IsPublishedKey, false);
      HasChanges = data.BoolOrDefault(HasChangesKey, false);
    }
  }

  internal class AppProcessContent {
    public string Icon { get; set; }

    public AppProcessContent(JObject content) {
      Icon = content.StringOrEmpty("icon");
    }

    /// <summary>
    /// Copies the icon string reference, so the copy's Icon can later be reassigned without
    /// touching the source object.
    /// </summary>
    public AppProcessContent(AppProcessContent other) {
      Icon = other.Icon;
    }
  }

  internal class DeviceContent {
    public string Icon { get; set; }

    public DeviceContent(JObject content) {
      Icon = content.StringOrEmpty("icon");
    }

    public DeviceContent(DeviceContent other) {
      Icon = other.Icon;
    }
  }

  internal class HomeApp : ISortable {
    private const string NameKey = "name";
    private const string OwnerKey = "owner";
    private const string AddrKey = "addr";
    private const string AuthorKey = "author";
    private const string IconUriKey = "iconURI";
    private const string CoverImageUriKey = "coverImageURI";
    private const string VersionKey = "version";
    private const string ReleaseStatusKey = "releaseStatus";
    private const string ShortDescriptionKey = "shortDescription";
    private const string StatusKey = "status";
    private const string HealthKey = "health";
    private const string DataValueKey = "value";
    private const string SharedByMeKey = "sharedByMe";
    private const string CreatedAtKey = "createdAt";
    private const string SharedAtKey = "sharedAt";
    private const string UpdatedAtKey = "updatedAt";
    private const string StudioKey = "studio";
    private const string DeviceLinksKey = "deviceLinks";
    private const string SourceHashCodeKey = "sourceHashCode";
    private const string PublicInfoHashCodeKey = "publicInfoHashCode";
    private const string ApiVersionKey = "apiVersion";
    private const string VideoCmafUrlKey = "videoCMAFUrl";
    private const string VideoHlsUrlKey = "videoHLSUrl";
    private const string VideoThumbUrlKey = "videoThumbnailUrl";

    public const string DEVELOPMENT_VERSION = "(Development)";
    private const string HEALTH_READY = "ready";
    private const string HEALTH_RUNNING = "running";
    private const string HEALTH_ATTENTION = "attention";
    private const string HEALTH_ERROR = "error";

    private string VideoUrlKey {
      // Picks the HLS key on Android and the CMAF key on every other platform. The constructor
      // reads it once, so VideoUrl reflects the platform at parse time.
      get { return AppContext.PlatformApp.GetPlatform() == "Android" ? VideoHlsUrlKey : VideoCmafUrlKey; }
    }

    public string Name { get; }

    public string DisplayName {
      // Owner can be null when the cloud omits it, and then its fields are passed as null.
      get { return Util.GetHomeDisplayName(Name, Owner?.Username, Owner?.DisplayName); }
    }

    public string Addr { get; }
    public UserPublicInfo Owner { get; }
    public UserPublicInfo Author { get; }
    public string IconUri { get; }
    public string CoverImageUri { get; }
    public string Version { get; }
    public string ReleaseStatus { get; }
    public string ShortDescription { get; }
    public string VideoUrl { get; }
    public string VideoThumbUrl { get; }
    public bool SharedByMe { get; }

    public AppStatus Status { get; }
    public AppHealth Health { get; }
    public StudioHomeApp Studio { get; }

    public long CreatedAt { get; }
    public long SharedAt { get; }
    public long UpdatedAt { get; }

    // local updated time when this App was received (not the cloud's updatedAt)
    public long LocalUpdatedTime { get; set; }

    public bool IsShared { get; }

    public bool IsDevelopment {
      get { return ReleaseStatus == "development"; }
    }

    public bool IsProduction {
      get { return ReleaseStatus == "production"; }
    }

    /// <summary>
    /// An app is a studio app whenever its JSON carried a studio object.
    /// </summary>
    public bool IsStudio {
      get { return Studio != null; }
    }

    public long SortTime {
      // Items owned by the current user sort by creation time and all others by share time. For
      // example, an owned app with createdAt 100 and sharedAt 500 gives 100. A null Owner compares
      // a null username against the current username.
      get { return (Owner?.Username == AppContext.CurrentUserUsername) ? CreatedAt : SharedAt; }
    }

    public long SortOrder {
      get { return SortTime; }
    }

    public bool IsAutoAdded { get; set; }

    public List<HomeDeviceLink> DeviceLinks { get; }

    public string SourceHashCode { get; }

    public string PublicInfoHashCode { get; }
    public int ApiVersion { get; }

    public HomeApp(JObject data) {
      Name = data.StringOrEmpty(NameKey);
      // Owner and Author are parsed only when present, so either can be null, and DisplayName and
      // SortTime reach them through ?. for that reason.
      if (data[OwnerKey] != null) {
        Owner = new UserPublicInfo((JObject)data[OwnerKey]);
      }
      if (data[AuthorKey] != null) {
        Author = new UserPublicInfo((JObject)data[AuthorKey]);
      }
      Addr = data.StringOrEmpty(AddrKey);
      IconUri = data.StringOrEmpty(IconUriKey);
      CoverImageUri = data.StringOrEmpty(CoverImageUriKey);
      Version = data.StringOrEmpty(VersionKey);
      ReleaseStatus = data.StringOrEmpty(ReleaseStatusKey);
      ShortDescription = data.StringOrEmpty(ShortDescriptionKey);
      SharedByMe = data.BoolOrDefault(SharedByMeKey, false);
      // The status object is optional. When it is absent, the ?. chain yields null and the app
      // counts as stopped.
      var st = ((JObject)data[StatusKey])?.StringOrEmpty(DataValueKey);
      if (st == null || st == "stopped") {
        Status = AppStatus.Stopped;
      }
      else if (st == "stopping") {
        Status = AppStatus.Stopping;
      }
      else if (st == "started") {
        Status = AppStatus.Started;
      }
      else if (st == "starting") {
        Status = AppStatus.Starting;
      }
      else {
        // Any other status text is logged and falls back to Stopped.
        Log.Error("Unknown app status: " + st);
        Status = AppStatus.Stopped;
      }

      var hs = ((JObject)data[HealthKey])?.StringOrEmpty(DataValueKey);
      // Health falls back differently from status. An absent health object means READY, but an
      // unrecognised value is logged and becomes ERROR.
      if (hs == null || hs == HEALTH_READY) {
        Health = AppHealth.READY;
      }
      else if (hs == HEALTH_RUNNING) {
        Health = AppHealth.RUNNING;
      }
      else if (hs == HEALTH_ATTENTION) {
        Health = AppHealth.ATTENTION;
      }
      else if (hs == HEALTH_ERROR) {
        Health = AppHealth.ERROR;
      }
      else {
        Log.Error("Unknown app health: " + hs);
        Health = AppHealth.ERROR;
      }

      CreatedAt = data.LongOrZero(CreatedAtKey);
      UpdatedAt = data.LongOrZero(UpdatedAtKey);
      // The presence of sharedAt alone marks the app as shared, and its value is then cast
      // directly to long.
      if ( data[SharedAtKey] != null ) {
        SharedAt = (long)data[SharedAtKey];
        IsShared = true;
      }
      else {
        SharedAt = 0;
        IsShared = false;
      }
      if (data[StudioKey] != null) {
        Studio = new StudioHomeApp((JObject)data[StudioKey]);
      }
      // The list is always created, so callers get an empty list rather than null when deviceLinks
      // is absent.
      DeviceLinks = new List<HomeDeviceLink>();
      if (data[DeviceLinksKey] != null) {
        var linksData = (JArray)data[DeviceLinksKey];
        foreach (var linkData in linksData) {
          DeviceLinks.Add(new HomeDeviceLink((JObject)linkData));
        }
      }
      // Links are ordered by LinkName with string.Compare, which is culture-sensitive and places a
      // null name before any text.
      DeviceLinks.Sort((a, b) => string.Compare(a.LinkName, b.LinkName));

      SourceHashCode = data.StringOrEmpty(SourceHashCodeKey);
      PublicInfoHashCode = data.StringOrEmpty(PublicInfoHashCodeKey);
      ApiVersion = data.IntOrZero(ApiVersionKey);
      // Reads whichever video key VideoUrlKey selects for the running platform.
      VideoUrl = data.StringOrEmpty(VideoUrlKey);
      VideoThumbUrl = data.StringOrEmpty(VideoThumbUrlKey);
    }

    /// <summary>
    /// Studio apps sort after all others, and among themselves by studio UpdatedAt. Two non-studio
    /// apps compare by the SemVersion of Version. For example, a studio app compared with a
    /// non-studio app returns 1, and the reverse returns -1.
    /// </summary>
    public int CompareTo(HomeApp other) {
      if (IsStudio && other.IsStudio) {
        return Studio.UpdatedAt.CompareTo(other.Studio.UpdatedAt);
      }
      if (IsStudio && !other.IsStudio) {
        return 1;
      }
      if (other.IsStudio && !IsStudio) {
        return -1;
      }

      var ver1 = new SemVersion(Version);
      var ver2 = new SemVersion(other.Version);

      return ver1.CompareTo(ver2);
    }
  }

  internal class HomeDevice : ISortable {
    public const string HEALTH_UNKNOWN = "unknown";
    public const string HEALTH_AVAILABLE = "available";
    public const string HEALTH_IN_USE = "inUse";
    public const string HEALTH_ATTENTION = "attention";
    public const string HEALTH_ERROR = "error";
    public const string HEALTH_FATAL = "fatal";
    public const string HEALTH_CONNECTING = "connecting";

    public const string AttrEncryptedKey = "encrypted";
    public const string AttrFailedKey = "failed";
    public const string AttrPartialKey = "partial";

    private const string NameKey = "name";
    private const string ProtocolIdKey = "protocolId";
    private const string SoftDeviceNameKey = "softDeviceName";
    private const string OwnerKey = "owner";
    private const string AddrKey = "addr";
    private const string IconUriKey = "iconURI";
    private const string CoverImageKey = "coverImageURI";
    private const string VersionKey = "version";
    private const string ShortDescriptionKey = "shortDescription";
    private const string ReleaseStatusKey = "releaseStatus";
    private const string ContributorsKey = "contributors";
    private const string SharedByMeKey = "sharedByMe";
    private const string UpdatedAtKey = "updatedAt";
    private const string CreatedAtKey = "createdAt";
    private const string SharedAtKey = "sharedAt";
    private const string HealthKey = "health";
    private const string UserEnabledKey = "userEnabled";
    private const string DataValueKey = "value";
    private const string ExplicitKey = "explicit";
    private const string NumInUseKey = "numInUse";
    private const string HealthCountdownStartKey = "healthCountdownStart";
    private const string HealthCountdownEndKey = "healthCountdownEnd";
    private const string ApiVersionKey = "apiVersion";
    private const string BridgeNameKey = "bridgeName";
    private const string BridgeOwnerNameKey = "bridgeOwnerName";
    private const string LocalInputTokenKey = "localInputToken";

    public string Name { get; }

    public string DisplayName {
      get { return Util.GetHomeDisplayName(Name, Owner?.Username, Owner?.DisplayName); }
    }

    public string ProtocolId { get; }
    public string SoftDeviceName { get; }
    public UserPublicInfo Owner { get; }
    public string Addr { get; }
    public string IconUri { get; }
    public string CoverImage { get; }
    public string Version { get; }
    public string ReleaseStatus { get; }
    public string ShortDescription { get; }
    public List<UserPublicInfo> Contributors { get; }
    public bool SharedByMe { get; }

    public DeviceHealth Health { get; }
    public bool UserEnabled { get; }
    public string BridgeName { get; }
    public string BridgeOwnerName { get; }
    public string LocalInputToken { get; }

    public long HealthCountdownStart { get; }
    public long HealthCountdownEnd { get; }

    public bool BadHealth {
      // CONNECTING counts as neither bad health nor connected, so both properties are false while
      // a device is connecting.
      get { return Health == DeviceHealth.ERROR || Health == DeviceHealth.FATAL || Health == DeviceHealth.UNKNOWN; }
    }

    public bool Connected {
      get { return Health == DeviceHealth.AVAILABLE || Health == DeviceHealth.IN_USE || Health == DeviceHealth.ATTENTION; }
    }

    public bool VisibleToUser { get; }

    public bool LocallyExecuting {
      // LocalInputToken is null when the localInputToken object is absent, and that also counts as
      // not executing locally.
      get { return !string.IsNullOrEmpty(LocalInputToken); }
    }

    public bool VisibleToUserApp(bool appOwnedByUser) {
      // Reduces to: visible whenever the app is not owned by the user, otherwise only if the
      // device was marked explicit. For example, an owned app with a non-explicit device gives
      // false.
      return !appOwnedByUser || (appOwnedByUser && VisibleToUser);
    }

    public long UpdatedAt { get; }
    public long CreatedAt { get; }
    public long SharedAt { get; }
    public bool IsShared { get; }
    public long NumInUse { get; }

    public long SortTime {
      get { return (Owner?.Username == AppContext.CurrentUserUsername) ? CreatedAt : SharedAt; }
    }

    public long SortOrder {
      get { return SortTime; }
    }

    // local updated time when this Device was received (not the cloud's updatedAt)
    public long LocalUpdatedTime { get; set; }

    public int ApiVersion { get; }

    public HomeDevice(JObject data) {
      Name = data.StringOrEmpty(NameKey);
      ProtocolId = data.StringOrEmpty(ProtocolIdKey);
      SoftDeviceName = data.StringOrEmpty(SoftDeviceNameKey);
      if (data[OwnerKey] != null) {
        Owner = new UserPublicInfo((JObject)data[OwnerKey]);
      }
      Addr = data.StringOrEmpty(AddrKey);
      IconUri = data.StringOrEmpty(IconUriKey);
      CoverImage = data.StringOrDefault(CoverImageKey, IconUri); // no cover image given, use icon instead
      Version = data.StringOrEmpty(VersionKey);
      ReleaseStatus = data.StringOrEmpty(ReleaseStatusKey);
      ShortDescription = data.StringOrEmpty(ShortDescriptionKey);
      SharedByMe = data.BoolOrDefault(SharedByMeKey, false);
      NumInUse = data.LongOrZero(NumInUseKey);

      UpdatedAt = data.LongOrZero(UpdatedAtKey);
      CreatedAt = data.LongOrZero(CreatedAtKey);
      if (data[SharedAtKey] != null) {
        // As for apps, the presence of sharedAt alone sets IsShared.
        SharedAt = (long)data[SharedAtKey];
        IsShared = true;
      }
      else {
        SharedAt = 0;
        IsShared = false;
      }

      Contributors = new List<UserPublicInfo>();
      // Util.IsNullOrEmpty checks the contributors token before it is cast to an array, so a
      // missing token leaves the list empty.
      if ( ! Util.IsNullOrEmpty(data[ContributorsKey]) ) {
        var contributorsData = (JArray)data[ContributorsKey];
        foreach ( var conJson in contributorsData ) {
          Contributors.Add(new UserPublicInfo((JObject)conJson));
        }
      }

      // Bridge names and the local input token are wrapped in objects with a value field. An
      // absent wrapper leaves the property null rather than empty.
      BridgeName = ((JObject)data[BridgeNameKey])?.StringOrEmpty(DataValueKey);
      BridgeOwnerName = ((JObject)data[BridgeOwnerNameKey])?.StringOrEmpty(DataValueKey);

      LocalInputToken = ((JObject)data[LocalInputTokenKey])?.StringOrEmpty(DataValueKey);

      // A missing health object or the text "unknown" maps to UNKNOWN. An unrecognised value is
      // logged and also becomes UNKNOWN.
      var hs = ((JObject)data[HealthKey])?.StringOrEmpty(DataValueKey);
      if (hs == null || hs == HEALTH_UNKNOWN) {
        Health = DeviceHealth.UNKNOWN;
      }
      else if (hs == HEALTH_AVAILABLE) {
        Health = DeviceHealth.AVAILABLE;
      }
      else if (hs == HEALTH_IN_USE) {
        Health = DeviceHealth.IN_USE;
      }
      else if (hs == HEALTH_ATTENTION) {
        Health = DeviceHealth.ATTENTION;
      }
      else if (hs == HEALTH_ERROR) {
        Health = DeviceHealth.ERROR;
      }
      else if (hs == HEALTH_FATAL) {
        Health = DeviceHealth.FATAL;
      }
      else if (hs == HEALTH_CONNECTING) {
        Health = DeviceHealth.CONNECTING;
      }
      else {
        Log.Error("Unknown device health: " + hs);
        Health = DeviceHealth.UNKNOWN;
      }

      var hsct = data.LongOrZero(HealthCountdownStartKey);
      // A zero countdown stays 0. Otherwise the cloud time is converted and its Ticks are divided
      // by TicksPerMillisecond, so the result counts milliseconds from the .NET tick origin rather
      // than from the Unix epoch.
      HealthCountdownStart = (hsct != 0) ? Util.ConvertFromCloudTime(hsct).Ticks / TimeSpan.TicksPerMillisecond : 0;
      var cdet = data.LongOrZero(HealthCountdownEndKey);
      HealthCountdownEnd = (cdet != 0) ? Util.ConvertFromCloudTime(cdet).Ticks / TimeSpan.TicksPerMillisecond : 0;

      var userEnabledJ = (JObject)data[UserEnabledKey];
      // An absent userEnabled object gives a null int?, which matches neither branch. UserEnabled
      // is therefore true only for the value 1 and stays false for 0, null or any other number.
      int? userEnabled = userEnabledJ?.IntOrZero(DataValueKey);
      if (userEnabled == 0) {
        UserEnabled = false;
      }
      else if (userEnabled == 1) {
        UserEnabled = true;
      }
      // VisibleToUser comes from the explicit flag, which defaults to false, and it feeds
      // VisibleToUserApp.
      VisibleToUser = data.BoolOrDefault(ExplicitKey, false);

      ApiVersion = data.IntOrZero(ApiVersionKey);
    }

    // non-static version can be used when otherName & otherOwner are fields
    // example: deviceLink.CompareForLink(link.LinkedDeviceName, link.LinkedDeviceOwnerName)
    internal bool CompareForLink(string otherName, string otherOwner) {
      // Names match without regard to case, while owner usernames must match exactly. This
      // overload reads Owner.Username directly, so Owner must be set.
      return Name.EqualsIgnoreCase(otherName) && Owner.Username == otherOwner;
    }

    internal bool CompareForLink(HomeDeviceLink other) {
      // Delegates to the string overload, using the link's linked device name and owner name.
      return CompareForLink(other.LinkedDeviceName, other.LinkedDeviceOwnerName);
    }

    internal static bool CompareForLink(string name, string otherName, string owner, string otherOwner) {
      // The static form returns false when either name is null. Owners are compared with ==, so
      // two null owners still match.
      if (name == null || otherName == null) {
        return false;
      }
      return name.EqualsIgnoreCase(otherName) && owner == otherOwner;
    }
  }

  internal class StudioSoftDevice : ISortable {
    private const string NameKey = "name";
    private const string IconUriKey = "iconURI";
    private const string LastUpdatedKey = "lastUpdated";
    private const string CreatedAtKey = "createdAt";
    private const string ReleaseStatusKey = "releaseStatus";
    private const string HasChangesKey = "hasChanges";
    private const string CoverImageUriKey = "coverImageURI";
    /// <summary>
    /// The short description is read from the summary key, unlike HomeApp and HomeDevice, which use
    /// shortDescription.
    /// </summary>
    private const string ShortDescriptionKey = "summary";
    private const string IsPublishedKey = "isPublished";
    private const string SourceHashCodeKey = "sourceHashCode";
    private const string PublicInfoHashCodeKey = "publicInfoHashCode";
    private const string ApiVersionKey = "apiVersion";

    public string Name { get; }
    public string IconUri { get; }
    public string CoverImageUri { get; }
    public string ShortDescription { get; }
    public long LastUpdatedAt { get; }
    public long CreatedAt { get; }
    public string ReleaseStatus { get; }
    public bool HasChanges { get; }
    public bool IsPublished { get; }
    public string SourceHashCode { get; }
    public string PublicInfoHashCode { get; }
    public long SortOrder {
      // Studio soft devices sort by creation time alone, with no check of ownership.
      get { return CreatedAt; }
    }
    public int ApiVersion { get; }

    public StudioSoftDevice(JObject data) {
      Name = data.StringOrEmpty(NameKey);
      IconUri = data.StringOrEmpty(IconUriKey);
      LastUpdatedAt = data.LongOrZero(LastUpdatedKey);
      CreatedAt = data.LongOrZero(CreatedAtKey);
      ReleaseStatus = data.StringOrEmpty(ReleaseStatusKey);
      HasChanges = data.BoolOrDefault(HasChangesKey, false);
      CoverImageUri = data.StringOrEmpty(CoverImageUriKey);
      ShortDescription = data.StringOrEmpty(ShortDescriptionKey);
      IsPublished = data.BoolOrDefault(IsPublishedKey, false);
      SourceHashCode = data.StringOrEmpty(SourceHashCodeKey);
      PublicInfoHashCode = data.StringOrEmpty(PublicInfoHashCodeKey);
      ApiVersion = data.IntOrZero(ApiVersionKey);
    }
  }

  internal class Blob {
    private const string UrlKey = "url";
    private const string ETagKey = "eTag";
    private const string ContentTypeKey = "contentType";
    private const string LastModifiedKey = "lastModified";

    public string Url { get; }
    public string ETag { get; }
    public string ContentType { get; }
    public long LastModified { get; } // UTC, millisecond precision.

    /// <summary>
    /// Missing fields fall back through StringOrEmpty, and LastModified through LongOrZero.
    /// </summary>
    public Blob(JObject json) {
      Url = json.StringOrEmpty(UrlKey);
      ContentType = json.StringOrEmpty(ContentTypeKey);
      ETag = json.StringOrEmpty(ETagKey);
      LastModified = json.LongOrZero(LastModifiedKey);
    }
  }
}
