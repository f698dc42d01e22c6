/*
 * Parses a deep link URI into a scenario and a dictionary of named path arguments. The constructor
 * checks the scheme, turns the path into unescaped segments, and switches on the first segment,
 * checking the segment count each scenario needs. Any mismatch throws DeepLinkUriFormatException,
 * which derives from UriFormatException, so one catch covers both this and a malformed URI string.
 * RequiresLogin then maps the chosen scenario to whether the user must be signed in.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Talratix
{
    internal class DeepLink
    {
        public const string CUSTOM_SCHEME = "dalvadex";

        /// <summary>
        /// These are the keys under which the constructor stores path arguments in Arguments.
        /// </summary>
        public const string ItemIdKey = "itemId";
        public const string UsernameKey = "username";
        public const string TimestampKey = "timestamp";
        public const string QuestionTitleSlugKey = "questionTitleSlug";
        public const string NameKey = "name";

        public static readonly IReadOnlyCollection<string> DEEP_LINK_AUTHORITIES = new[]
        {
            "applinks.products.example",
            "applinks.products-net.example",
            "applinks.products-io.example"
        };

        private static readonly List<string> VALID_SCHEMES = new List<string>
        {
            CUSTOM_SCHEME,
            Uri.UriSchemeHttp,
            Uri.UriSchemeHttps,
        };

        /// <summary>
        /// Each value is chosen by the first path segment in the constructor, sometimes refined by
        /// the second.
        /// </summary>
        public enum DeepLinkScenario
        {
            Launch,
            Signup,
            Invite,
            HomeApp,
            HomeDevice,
            ActionAccept,
            Showroom,
            ShowroomApp,
            ShowroomDevice,
            ShowroomMakerWanted,
            SettingsNotifications,
            QuestionAndAnswer,
            QuestionThread,
            PublicProfile,
        }

        public Uri Uri { get; }
        public DeepLinkScenario Scenario { get; }

        /// <summary>
        /// Launch, the Showroom scenarios and PublicProfile fall to the default and need no login.
        /// </summary>
        public bool RequiresLogin
        {
            get
            {
                switch (Scenario)
                {
                    case DeepLinkScenario.Signup:
                    case DeepLinkScenario.Invite:
                    case DeepLinkScenario.HomeApp:
                    case DeepLinkScenario.HomeDevice:
                    case DeepLinkScenario.ActionAccept:
                    case DeepLinkScenario.SettingsNotifications:
                    case DeepLinkScenario.QuestionAndAnswer:
                    case DeepLinkScenario.QuestionThread:
                        return true;
                    default:
                        return false;   
                }
            }
        }

        /// <summary>
        /// new Uri throws UriFormatException for a malformed string before any deep link check
        /// runs.
        /// </summary>
        public DeepLink(string deepLinkString) : this(new Uri(deepLinkString))
        {
        }

        /// <summary>
        /// Filled by the constructor with values keyed by the Key constants, for example
        /// UsernameKey and NameKey for a home link; left empty for scenarios without arguments.
        /// </summary>
        public Dictionary<string, string> Arguments { get; } = new Dictionary<string, string>();

        public DeepLink(Uri deepLinkUri)
        {
            Uri = deepLinkUri;

            List<string> segments = null;

            // The scheme must match one of the three entries exactly; Uri reports schemes in lower
            // case.
            if (VALID_SCHEMES.IndexOf(Uri.Scheme) < 0)
            {
                DeepLinkFail("Invalid scheme: " + Uri.Scheme);
            }

            // Example: an http link with path /home/dapps/alice/lamp/ splits into "", home, dapps,
            // alice, lamp, "". The leading and trailing empty strings are dropped below, leaving
            // four segments.
            segments = new List<string>(Uri.AbsolutePath.Split('/'));
            DeepLinkAssert(segments.Count > 0, "Invalid deep link path");
            if (string.IsNullOrEmpty(segments[0]))
            {
                segments.RemoveAt(0);
            }
            DeepLinkAssert(segments.Count > 0, "Invalid deep link path");
            // A trailing slash leaves an empty last entry; the check above guarantees the list is
            // not empty here.
            if (string.IsNullOrEmpty(segments[segments.Count - 1]))
            {
                segments.RemoveAt(segments.Count - 1);
            }
            if (Uri.Scheme == CUSTOM_SCHEME)
            {
                segments.Insert(0, Uri.Authority);
            }
            // An http link whose path is only / reaches here with no segments and is rejected.
            DeepLinkAssert(segments.Count > 0, "Invalid deep link path");

            // Unescaping after the split keeps an escaped slash inside its own segment.
            segments = segments.Select(e => Uri.UnescapeDataString(e)).ToList();

            // Launch, signup and invite return at once and ignore any further segments.
            switch (segments[0])
            {
                case "launch":
                    Scenario = DeepLinkScenario.Launch;
                    return;
                case "signup":
                    Scenario = DeepLinkScenario.Signup;
                    return;
                case "invite":
                    Scenario = DeepLinkScenario.Invite;
                    return;
                case "home":
                    // A home link must be exactly home, a type, a username and a name: four
                    // segments.
                    DeepLinkAssert(segments.Count == 4, "Home deep link must have a category, username, and a name");

                    switch (segments[1])
                    {
                        case "dapps":
                            Scenario = DeepLinkScenario.HomeApp;
                            break;
                        case "devices":
                            Scenario = DeepLinkScenario.HomeDevice;
                            break;
                        default:
                            // DeepLinkFail throws, so the arguments below are added only for dapps
                            // or devices.
                            DeepLinkFail("Home deep link must specify a type of item to go to");
                            break;
                    }
                    Arguments.Add(UsernameKey, segments[2]);
                    Arguments.Add(NameKey, segments[3]);
                    break;
                case "action-accept":
                    DeepLinkAssert(segments.Count == 2, "Action accept deep link must have an action ID");
                    Scenario = DeepLinkScenario.ActionAccept;
                    Arguments.Add(ItemIdKey, segments[1]);
                    break;
                case "showroom":
                    // A bare showroom link opens the showroom itself; otherwise a type and a name
                    // must follow, three segments in all.
                    if (segments.Count == 1)
                    {
                        Scenario = DeepLinkScenario.Showroom;
                        return;
                    }
                    switch(segments[1])
                    {
                        case "dapps":
                            DeepLinkAssert(segments.Count == 3, "Showroom DApps must specify a name");
                            Scenario = DeepLinkScenario.ShowroomApp;
                            Arguments.Add(NameKey, segments[2]);
                            break;
                        case "devices":
                            DeepLinkAssert(segments.Count == 3, "Showroom devices must specify a name");
                            Scenario = DeepLinkScenario.ShowroomDevice;
                            Arguments.Add(NameKey, segments[2]);
                            break;
                        case "maker-wanted":
                            DeepLinkAssert(segments.Count == 3, "Showroom maker wanted devices must specify a name");
                            Scenario = DeepLinkScenario.ShowroomMakerWanted;
                            Arguments.Add(NameKey, segments[2]);
                            break;
                        default:
                            DeepLinkFail("Invalid showroom deep link path segment");
                            break;
                    }
                    break;
                case "questions":
                    // Either the bare questions list, or a thread addressed by username, timestamp
                    // and title slug.
                    if(segments.Count == 1)
                    {
                        Scenario = DeepLinkScenario.QuestionAndAnswer;
                        return;
                    }
                    DeepLinkAssert(segments.Count == 4, "Q&A deep link needs to either have no additional path segmentsafter questions or have a username, timestamp, and question title slug");
                    Scenario = DeepLinkScenario.QuestionThread;
                    Arguments.Add(UsernameKey, segments[1]);
                    Arguments.Add(TimestampKey, segments[2]);
                    Arguments.Add(QuestionTitleSlugKey, segments[3]);
                    break;
                case "public-profile":
                    DeepLinkAssert(segments.Count == 2, "Public profile must have a username");
                    Scenario = DeepLinkScenario.PublicProfile;
                    Arguments.Add(UsernameKey, segments[1]);
                    break;
                case "settings":
                    // Only notifications is a known settings category; any other value throws.
                    DeepLinkAssert(segments.Count == 2, "Settings must have a category");
                    switch(segments[1])
                    {
                        case "notifications":
                            Scenario = DeepLinkScenario.SettingsNotifications;
                            break;
                        default:
                            DeepLinkFail("Invalid settings deep link path segment");
                            break;
                    }
                    break;
                default:
                    DeepLinkFail("Invalid first path segment");
                    break;
            }
        }

        /// <summary>
        /// Throws when condition is false, attaching the URI being parsed.
        /// </summary>
        private void DeepLinkAssert(bool condition, string message)
        {
            if(!condition)
            {
                throw new DeepLinkUriFormatException(message, Uri);
            }
        }

        private void DeepLinkFail(string message)
        {
            throw new DeepLinkUriFormatException(message, Uri);
        }
    }

    /// <summary>
    /// ToString adds the offending URI after the base exception text.
    /// </summary>
    internal class DeepLinkUriFormatException : UriFormatException
    {
        public Uri InvalidUri { get; }

        public DeepLinkUriFormatException(string message, Uri invalidUri) : base(message)
        {
            InvalidUri = invalidUri;
        }

        public override string ToString()
        {
            var builder = new StringBuilder(base.ToString());
            builder.Append(" Invalid Uri: ");
            builder.Append(InvalidUri);
            return builder.ToString();
        }
    }
}
