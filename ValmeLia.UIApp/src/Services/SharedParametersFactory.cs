using Autodesk.Revit.DB;
using ValmeLia.Core.Extensions;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.SharedParameters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ValmeLia.UIApp.Services
{
    /// <summary>
    /// Reads a tab-separated shared-parameter file from an embedded resource when constructed. It
    /// builds groups, parameters and one group per ETIM class, and matches TClass values to class
    /// codes through their descriptions.
    /// </summary>
    public class SharedParametersFactory<TClass> : ISharedParametersFactory<TClass>
        where TClass : Enum
    {
        #region Fields

        /// <summary>
        /// Anchored pattern of 2–4 letters, 3–6 digits and an optional dot plus one digit. "AB123"
        /// and "ABCD123456.7" match; "AB12" fails because it has only two digits.
        /// </summary>
        private string _etimClassPattern = @"^[a-zA-Z]{2,4}[0-9]{3,6}(\.[0-9])?$";
        private ICollection<SharedParameterETIMGroup<TClass>> _etimGroups = new List<SharedParameterETIMGroup<TClass>>();
        private ICollection<SharedParameterGroup> _groups = new List<SharedParameterGroup>();
        private ICollection<SharedParameter<TClass>> _parameters = new List<SharedParameter<TClass>>();
        /// <summary>
        /// Parameters whose names fail the class check are kept here so every bad name can be
        /// reported at once.
        /// </summary>
        private ICollection<SharedParameter<TClass>> _invalidParameters = new List<SharedParameter<TClass>>();

        #endregion

        #region Properties

        public ICollection<SharedParameterETIMGroup<TClass>> EtimGroups => _etimGroups;
        public ICollection<SharedParameterGroup> Groups => _groups;
        public ICollection<SharedParameter<TClass>> Parameters => _parameters;
        public ICollection<SharedParameter<TClass>> InvalidParameters => _invalidParameters;
        #endregion

        #region Constructor

        /// <summary>
        /// Creates an instance of <see cref="SharedParametersFactory{TClass}"/>.
        /// </summary>
        /// <param name="configuration">A <see cref="SharedParametersConfiguration"/> instance of configuration path where the file is stored with its name.</param>
        /// <param name="assembly">An assembly containing embedded shared parameters .txt file.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public SharedParametersFactory(SharedParametersConfiguration configuration, Assembly assembly)
        {
            if (configuration == null)
                throw new ArgumentNullException("SharedParametersConfiguration can't be null");

            // A blank path is rejected as well, because the resource is looked up by this path.
            if (configuration.Path == null || string.IsNullOrWhiteSpace(configuration.Path))
                throw new ArgumentNullException("SharedParametersConfiguration Path property can't be null");

            // Parsing must run first because it fills _invalidParameters. A single bad parameter
            // name makes construction throw after the whole file has been read.
            ParseSharedParametersFile(configuration, assembly);
            ValidateCollections();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns most specific group from collection, based on passed ETIM class.
        /// </summary>
        /// <param name="etimClass">Nullable <see cref="TClass"/> generic type representing ETIM class.</param>
        /// <returns>Nullable <seealso cref="SharedParameterETIMGroup{TClass}"/> object from the collection.</returns>
        /// <exception cref="InvalidDataException"></exception>
        public SharedParameterETIMGroup<TClass> GetETIMGroup(TClass etimClass)
        {
            // Class strings that differ only in case share one group, so one match is expected
            // here.
            var groups = _etimGroups.Where(g => g.EtimClass.Equals(etimClass));

            if (!groups.Any())
                return null;

            if (groups.Count() != 1)
                throw new InvalidDataException($"There was more than one group found with the specified ETIM class: {etimClass}");

            return groups.FirstOrDefault();
        }

        /// <summary>
        /// Returns a <seealso cref="SharedParameter{TClass}"/> representing the property from shared parameters file.
        /// </summary>
        /// <param name="etimClass"><see cref="TClass"/> instance represeting ETIM class of the property.</param>
        /// <param name="group">string representing the name of the group the property belongs to. The default value is 'EN'.</param>
        /// <returns>Returns a <seealso cref="SharedParameter{TClass}"/> instance or throws an exception.</returns>
        /// <exception cref="InvalidDataException"></exception>
        public SharedParameter<TClass> GetParameter(TClass etimClass, string group = "EN")
        {
            // The group name is compared case-insensitively. Zero matches and several matches both
            // throw.
            var parameters = _parameters.Where(p => p.EtimClass.Equals(etimClass) && p.Group.Name.ToLower() == group.ToLower());
            if (parameters.Count() != 1)
                throw new InvalidDataException($"There was more than one parameter found with specified ETIM class: {etimClass} and group: {group}");

            return parameters.FirstOrDefault();
        }

        /// <summary>
        /// Returns a <seealso cref="Parameter"/> from element found by ETIM class with passed name.
        /// </summary>
        /// <param name="etimClass"><see cref="TClass"/> instance represeting ETIM class of the property.</param>
        /// <param name="element">An <seealso cref="Element"/> instance the property is attached to.</param>
        /// <param name="group">string representing the name of the group the property belongs to. The default value is 'EN'.</param>
        /// <returns>A Revit <seealso cref="Parameter"/> instance retrieved from an element by its guid.</returns>
        /// <exception cref="InvalidDataException"></exception>
        public Parameter GetParameter(TClass etimClass, Element element, string group = "EN")
        {
            SharedParameter<TClass> sharedParameter = this.GetParameter(etimClass, group)
                ?? throw new InvalidDataException($"Can't obtain shared parameter with etim class: {etimClass} and group: {group}" +
                "from shared parameters file.");

            // Revit returns null when the element does not carry a parameter with this GUID.
            return element.get_Parameter(sharedParameter.Guid);
        }

        /// <summary>
        /// Returns a <seealso cref="Parameter"/> from symbol found by ETIM class with passed name.
        /// </summary>
        /// <param name="etimClass"><see cref="TClass"/> instance represeting ETIM class of the property.</param>
        /// <param name="symbol">An <seealso cref="FamilySymbol"/> instance the property is attached to.</param>
        /// <param name="group">string representing the name of the group the property belongs to. The default value is 'EN'.</param>
        /// <returns>A Revit <seealso cref="Parameter"/> instance retrieved from a symbol by its guid.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public Parameter GetParameter(TClass etimClass, FamilySymbol symbol, string group = "EN")
        {
            if (etimClass is null)
                throw new InvalidDataException(nameof(etimClass));

            if (symbol is null)
                throw new ArgumentNullException(nameof(symbol));

            Element element = symbol as Element;
            return this.GetParameter(etimClass, element, group);
        }

        private void ValidateCollections()
        {
            // Lists each invalid parameter name on its own line.
            if (_invalidParameters.Any())
                throw new InvalidDataException($"There are {_invalidParameters.Count()} shared parameters found with invalid etim classes:\n" +
                    $"{String.Join($"{Environment.NewLine}", _invalidParameters.Select(p => "Name: " + p.Name))}");
        }

        /// <summary>
        /// Validates an <seealso cref="Enum"/> type argument.
        /// </summary>
        /// <param name="enumType">An <seealso cref="Enum"/> type.</param>
        /// <exception cref="InvalidEnumArgumentException">Thrown when an argument is not an enum type or doesn't contain any values.</exception>
        private void ValidateEnum(Type enumType)
        {
            var paramName = nameof(enumType);
            if (!enumType.IsEnum)
                throw new InvalidEnumArgumentException($"{paramName} have to be an Enum type.");

            if (Enum.GetValues(enumType).Length == 0)
                throw new InvalidEnumArgumentException($"{paramName} doesn't contain any values.");
        }

        private void ParseSharedParametersFile(SharedParametersConfiguration configuration, Assembly assembly)
        {
            // Rows are split on '\n' only. Only rows starting with "group" or "param", in any
            // case, are used, and all other rows are ignored.
            string[] rows = assembly.ReadEmbeddedResourceText(configuration.Path).Split('\n');

            foreach (string row in rows)
            {
                if (row.ToLower().StartsWith("group"))
                {
                    // GROUP rows must come before the PARAM rows that use them, because each
                    // parameter looks up its group by id while the file is parsed.
                    AddSharedParametersGroup(row);
                    continue;
                }

                if (row.ToLower().StartsWith("param"))
                {
                    AddSharedParametersParameter(row);
                    continue;
                }
            }


            // Runs after all rows so each ETIM group gets every valid parameter of its class.
            // Invalid parameters never form groups.
            foreach (var etimClass in _parameters.Select(p => p.EtimClassString).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                AddSharedParameterEtimGroup(etimClass);
            }
        }

        private void AddSharedParameterEtimGroup(string etimClass)
        {
            if (etimClass is null)
                throw new ArgumentNullException(nameof(etimClass));

            var filteredParameters = _parameters.Where(p => p.EtimClassString.ToLower() == etimClass.ToLower());

            // The enum description is compared case-insensitively, and the first match wins.
            Enum enumValue = Enum.GetValues(typeof(TClass)).Cast<Enum>().FirstOrDefault(c => c.GetDescription().ToLower() == etimClass.ToLower());

            if (enumValue is null)
                throw new InvalidOperationException($"No matching ETIM class found for '{etimClass}'.");

            _etimGroups.Add(new SharedParameterETIMGroup<TClass>((TClass)enumValue, etimClass, filteredParameters));
        }

        private void AddSharedParametersParameter(string row)
        {
            // Field 1 is the GUID, field 2 the name, field 5 the group id and field 7 the
            // description. First throws when no group with that id has been parsed yet, and
            // int.Parse throws on a non-numeric id.
            string[] arrayRow = row.Split('\t');
            var group = _groups.First(g => g.Id == int.Parse(arrayRow[5]));

            Guid guid = new Guid(arrayRow[1]);
            string name = arrayRow[2];
            string description = arrayRow[7];

            // Parameters with invalid names are still built so their names can be reported.
            bool valid = GetEtimClass(name, out TClass etimClass, out string etimClassString);

            var parameter = new SharedParameter<TClass>(guid, name, description, group, etimClassString, etimClass);

            if (valid)
                _parameters.Add(parameter);
            else
                _invalidParameters.Add(parameter);
        }

        private void AddSharedParametersGroup(string row)
        {
            string[] arrayRow = row.Split('\t');

            // GROUP rows carry the id in field 1 and the name in field 2.
            if (!int.TryParse(arrayRow[1].RemoveWhitespace(), out int id))
                throw new FormatException("Invalid ID format.");

            // Whitespace is stripped, so "My Group" is stored as "MyGroup", and GetParameter's
            // group argument must match that form.
            string name = arrayRow[2].RemoveWhitespace();

            _groups.Add(new SharedParameterGroup(name, id));
        }

        private bool GetEtimClass(string name, out TClass etimClass, out string etimClassString)
        {
            etimClass = default;
            etimClassString = string.Empty;

            if (!name.Contains('-'))
                // Name doesn't contain a dash, therefore it's not the expected format.
                return false;

            // The class is the text before the first dash, so "AB123 - Width" gives "AB123".
            var result = name.Split('-').First().Trim();

            // A name like "- Width" leaves an empty prefix, which is treated as invalid. Checking
            // here avoids the exception IsEtimClassValid throws on blank input.
            if (string.IsNullOrWhiteSpace(result))
                return false;

            if (!IsEtimClassValid(result))
                return false;

            etimClassString = result;

            // Ignores case and whitespace when comparing, so "ab 123" matches a description of
            // "AB123".
            foreach (TClass enumValue in Enum.GetValues(typeof(TClass)))
            {
                if (enumValue.GetDescription().ToLower().RemoveWhitespace() == etimClassString.ToLower().RemoveWhitespace())
                {
                    etimClass = enumValue;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Public, and throws on null or blank input instead of returning false.
        /// </summary>
        public bool IsEtimClassValid(string etimClassString)
        {
            if (etimClassString is null)
                throw new ArgumentNullException(nameof(etimClassString));

            if (string.IsNullOrWhiteSpace(etimClassString))
                throw new ArgumentException("ETIM class string cannot be empty or contain only whitespace.", nameof(etimClassString));

            return Regex.Match(etimClassString, _etimClassPattern).Success;
        }
        #endregion 
    }
}
