/*
 * Immutable key that identifies an object by its name plus its owner's name. Equality and hashing
 * both use the two strings, so equal keys find the same entry in a dictionary or set.
 */
using System;
using System.Collections.Generic;

namespace Talratix
{
    class HomeObjectKey
    {
        public string Name { get; }
        public string OwnerName { get; }

        public HomeObjectKey(string name, string ownerName)
        {
            Name = name;    
            OwnerName = ownerName;  
        }

        public override bool Equals(Object obj)
        {
            if (obj is HomeObjectKey)
            {
                var o = obj as HomeObjectKey;
                return Name == o.Name && OwnerName == o.OwnerName;
            }
            // Falls back to object's reference equality, which is false for any object that is not
            // a HomeObjectKey, including null.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            int hashCode = 607827781;
            // Mixes Name, then OwnerName, into the seed. The default string comparer hashes a null
            // name to 0 instead of throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OwnerName);
            return hashCode;
        }

        public override string ToString()
        {
            return $"HomeObjectKey: Name='{Name}', OwnerName='{OwnerName}'";
        }
    }
}
