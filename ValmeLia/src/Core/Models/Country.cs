/*
 * Holds a country's name and code and compares countries by value: two instances are equal when
 * their runtime types match and both Code and Name match. The hash is built from the same two
 * fields, so equal countries hash alike.
 */
using System;

namespace ValmeLia.Core.Models
{
    [Serializable]
    public class Country
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public Country(string name, string code)
        {
            Name = name;
            Code = code;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            Country other = (Country)obj;
            return other.Code == Code && other.Name == Name;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 13;
                // A null field adds 0. Inside unchecked, the multiply-and-add wraps on overflow
                // instead of throwing.
                hash = hash * 3 + (Code == null ? 0 : Code.GetHashCode());
                hash = hash * 3 + (Name == null ? 0 : Name.GetHashCode());
                return hash;
            }
        }
    }
}
