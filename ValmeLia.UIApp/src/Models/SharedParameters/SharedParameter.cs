/*
 * Describes shared parameters and their groupings. Each SharedParameter carries a Guid, a name, a
 * data type, a group and an ETIM class, given both as a string and as a value of the enum TClass.
 * SharedParameterETIMGroup bundles a sequence of parameters under one class value and class
 * string. SharedParameterGroup pairs a name with an integer id and, unlike the other two types,
 * has settable properties.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ValmeLia.UIApp.Models.SharedParameters
{
    public class SharedParameter<TClass> where TClass : Enum
    {
        private Guid _guid;
        public Guid Guid { get { return _guid; } }
        public string Name { get; }
        public string DataType { get; }
        public SharedParameterGroup Group { get; }
        public string EtimClassString { get; }
        public TClass EtimClass { get; }
        /// <summary>
        /// When etimClass is omitted, EtimClass holds default(TClass), however etimClassString is
        /// set.
        /// </summary>
        public SharedParameter(Guid guid, string name, string dataType, SharedParameterGroup group, string etimClassString, TClass etimClass = default)
        {
            _guid = guid;
            Name = name;
            DataType = dataType;
            Group = group;
            EtimClassString = etimClassString;
            EtimClass = etimClass;
        }
    }

    public class SharedParameterETIMGroup<TClass> where TClass : Enum
    {
        private TClass _etimClass;
        private string _etimClassString;
        private IEnumerable<SharedParameter<TClass>> _parameters;
        public TClass EtimClass { get { return _etimClass; } }
        public string EtimClassString { get { return _etimClassString; } }
        public IEnumerable<SharedParameter<TClass>> Parameters { get { return _parameters; } }
        /// <summary>
        /// Keeps the sequence reference it is given, so Parameters reflects later changes to a
        /// mutable collection passed in.
        /// </summary>
        public SharedParameterETIMGroup(
            TClass etimClass,
            string etimClassString,
            IEnumerable<SharedParameter<TClass>> parameters)
        {
            _etimClass = etimClass;
            _etimClassString = etimClassString;
            _parameters = parameters;
        }
    }
    public class SharedParameterGroup
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public SharedParameterGroup(string name, int id)
        {
            Name = name;
            Id = id;
        }

    }
}
