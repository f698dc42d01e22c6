using System.Collections.Generic;
using System.Linq;

namespace Talratix
{
    /// <summary>
    /// Compares topic lists element by element, in order, so ["a","b"] and ["b","a"] are different
    /// keys. A null list or null element throws.
    /// </summary>
    class ListKeyComparer : IEqualityComparer<List<string>>
    {
        public bool Equals(List<string> x, List<string> y)
        {
            if (x.Count != y.Count)
                return false;

            for (int i = 0; i < x.Count; i++)
            {
                if (x[i] != y[i])
                    return false;
            }

            return true;
        }

        public int GetHashCode(List<string> obj)
        {
            int hash = 17;
            for (int i = 0; i < obj.Count; i++)
            {
                // Only the multiplication is unchecked; the addition follows the project's
                // overflow setting. For ["a"] the hash is 17*23 + hash("a").
                hash = unchecked(hash * 23) + obj[i].GetHashCode();
            }

            return hash;
        }
    }


    /// <summary>
    /// This class tracks the topics "reference count". Say one part of the code asks for topic "abc", and another part
    /// asks for "abc". Whenever you add new ones, you'll get back a list of those that were newly added. 
    /// This pairs up when you remove, which will result in only
    /// those whose count drops to zero being removed.
    /// </summary>
    class ListenerTopics
    {
        public bool IsEmpty => refDict.Count == 0;

        public IList<List<string>> AllTopics => refDict.Keys.ToList();

        Dictionary<List<string>, int> refDict = new Dictionary<List<string>, int>(new ListKeyComparer());

        /// <summary>
        /// Returns a list of the newly added topics. You use this to then go out and register them with the cloud.
        /// </summary>
        public List<List<string>> AddTopics(IList<List<string>> addList)
        {
            var retVal = new List<List<string>>();

            foreach (var list in addList)
            {
                // The keys are the caller's list instances, so mutating a list after adding it
                // corrupts the dictionary lookup.
                if (refDict.ContainsKey(list))
                {
                    refDict[list] += 1;
                }
                else
                {
                    refDict[list] = 1;
                    retVal.Add(list);
                }
            }

            return retVal;
        }

        /// <summary>
        /// If force is not true, restricts its removal to lists whose count drops to 0
        /// (so we don't remove things still in use)
        /// </summary>
        public List<List<string>> RemoveTopics(
            IList<List<string>> removeList, 
            bool force = false)
        {
            var retVal = new List<List<string>>();

            if (removeList == null)
                return retVal;

            foreach (var list in removeList)
            {
                // Topics that were never added are ignored and are not returned.
                if (refDict.ContainsKey(list))
                {
                    // A non-short-circuit OR; both sides are cheap. With force set, the topic is
                    // dropped whatever its count.
                    if (refDict[list] == 1 | force)
                    {
                        refDict.Remove(list);
                        retVal.Add(list);
                    }
                    else
                        refDict[list] -= 1;
                }
            }

            return retVal;
        }

        public bool HasTopic(List<string> topic) => refDict.ContainsKey(topic);



    }
}
