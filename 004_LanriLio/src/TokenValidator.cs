/*
 * Provides static checks that throw a LanriLioException wrapping a TypeFailure when a token is
 * null or not of the required JSON type. The string checks differ only in the description placed
 * before the message suffix.
 */
using Newtonsoft.Json.Linq;

abstract class TokenValidator {
    public static void RequireString(JToken value, string description) {
        if (value?.Type == JTokenType.String) { return; }
        throw new LanriLioException(new TypeFailure(description + ResourceStrings.Lookup(46414)));
    }

    public static void RequireString(JToken v) {
        RequireString(v, ResourceStrings.Lookup(6212));
    }

    public static void RequireKey(JToken v) {
        RequireString(v, ResourceStrings.Lookup(6258));
    }

    public static void RequireValue(JToken v) {
        RequireString(v, ResourceStrings.Lookup(6536));
    }

    /// <summary>
    /// Both pair checks test the first token with the plain string description; only the check on
    /// the second token differs, as key or value.
    /// </summary>
    public static void RequireStringAndKey(JToken v, JToken value2) {
        RequireString(v);
        RequireKey(value2);
    }

    public static void RequireKeyAndValue(JToken v, JToken value2) {
        RequireString(v);
        RequireValue(value2);
    }

    public static void RequireComment(JToken v) {
        if (v?.Type == JTokenType.Comment) { return; }
        throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(46460)));
    }

    public static void RequireObject(JToken v) {
        if (v?.Type == JTokenType.Object) { return; }
        throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(46744)));
    }

    /// <summary>
    /// Derived validators pass this context in; none of the static checks use it.
    /// </summary>
    protected readonly EdgeClient context;
    public TokenValidator(EdgeClient center) {
        context = center;
    }
}
