/*
 * Yields the combo box members that satisfy a given specification and records that specification's
 * value on the filter. Property is fixed at construction, while Value changes whenever Filter is
 * enumerated.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;
using ValmeLia.Core.Abstractions;
using ValmeLia.Core.Models.Enums;

namespace ValmeLia.UIApp.Models
{
    public class RunSettingsFilter : IFilter<ComboBoxMember>
    {
        private readonly RunSettingsProperty _property;
        private string? _value;

        public RunSettingsProperty Property => _property;

        public string? Value => _value;

        public RunSettingsFilter(RunSettingsProperty property, string? value)
        {
            _property = property;
            _value = value;
        }

        /// <summary>
        /// As an iterator, the body runs only on enumeration, so Value is overwritten at the first
        /// MoveNext rather than at the call. A specification of any other type than
        /// ComboBoxMemberSpecification leaves the cast null, and the dereference throws.
        /// </summary>
        public IEnumerable<ComboBoxMember> Filter(IEnumerable<ComboBoxMember> items, ISpecification<ComboBoxMember> specification)
        {
            var comboBoxMemberSpecification = specification as ComboBoxMemberSpecification;
            _value = comboBoxMemberSpecification!.Value;

            foreach (var member in items)
            {
                if (comboBoxMemberSpecification.IsSatisfied(member))
                {
                    yield return member;
                }
            }
        }
    }
}
