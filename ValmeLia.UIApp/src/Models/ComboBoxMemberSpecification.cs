using Autodesk.Revit.UI;
using ValmeLia.Core.Abstractions;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// Satisfied by a combo box member whose shown text or name equals Value.
    /// </summary>
    public class ComboBoxMemberSpecification : ISpecification<ComboBoxMember>
    {
        public string Value { get; }

        public ComboBoxMemberSpecification(string value)
        {
            Value = value;
        }

        public bool IsSatisfied(ComboBoxMember member)
        {
            return member != null && (member.ItemText == Value || member.Name == Value);
        }
    }
}
