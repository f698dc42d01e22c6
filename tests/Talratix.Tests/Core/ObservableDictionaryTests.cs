using System.Collections.Generic;
using System.Collections.Specialized;
using Talratix;
using Xunit;

namespace Talratix.Tests.Core
{
    // The object-variable editor rests on these rules: a written value is validated first,
    // an invalid one is kept only when AddOnValidationFail is set, and only a real change of an
    // existing key raises Replace (which marks the member modified).
    public class ObservableDictionaryTests
    {
        static ObservableDictionary<string, object> Make(bool addOnFail, List<NotifyCollectionChangedEventArgs> events)
        {
            // Starts with n = 1L, the old value in the Replace events.
            var dict = new ObservableDictionary<string, object> { { "n", 1L } };
            // Accepts anything whose text parses as a long and stores the parsed long. For
            // example, "42" is stored as 42L.
            dict.Validate = (object oldValue, object newValue, string key, out object parsed) =>
            {
                parsed = null;
                // A null value gives null text, which TryParse rejects.
                if (!long.TryParse(newValue?.ToString(), out var l))
                    return false;
                parsed = l;
                return true;
            };
            dict.AddOnValidationFail = addOnFail;
            dict.CollectionChanged += (s, e) => events.Add(e);
            return dict;
        }

        [Fact]
        public void ValidValueIsStoredParsedAndRaisesReplace()
        {
            var events = new List<NotifyCollectionChangedEventArgs>();
            var dict = Make(false, events);

            dict["n"] = "42";

            Assert.Equal(42L, dict["n"]);
            var e = Assert.Single(events);
            Assert.Equal(NotifyCollectionChangedAction.Replace, e.Action);
            Assert.Equal(new KeyValuePair<string, object>("n", 1L), e.OldItems[0]);
            Assert.Equal(new KeyValuePair<string, object>("n", 42L), e.NewItems[0]);
        }

        [Fact]
        public void InvalidValueIsDroppedUnlessAddOnValidationFail()
        {
            var events = new List<NotifyCollectionChangedEventArgs>();
            var strict = Make(false, events);
            // The invalid write leaves 1L in place and raises no event.
            strict["n"] = "abc";
            Assert.Equal(1L, strict["n"]);
            Assert.Empty(events);

            // This shares the events list. The strict dictionary added nothing, so the single
            // event is the lenient dictionary's Replace.
            var lenient = Make(true, events);
            lenient["n"] = "abc";
            Assert.Equal("abc", lenient["n"]);
            Assert.Single(events);
        }

        [Fact]
        public void UnchangedValueRaisesNothing()
        {
            var events = new List<NotifyCollectionChangedEventArgs>();
            var dict = Make(true, events);

            // 1L equals the stored value, so nothing is raised even with AddOnValidationFail set.
            dict["n"] = 1L;

            Assert.Empty(events);
        }
    }
}
