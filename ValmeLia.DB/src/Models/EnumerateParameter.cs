/*
 * Holds a mutable pairing of an HGSharedParameterETIMClass value with the Revit StorageType its
 * parameter uses, and exposes the enum's text form through NameString.
 */
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models.Enums;
using Autodesk.Revit.DB;
using Document = Autodesk.Revit.DB.Document;

namespace ValmeLia.DB.Models
{
    public	class EnumerateParameter
    {

        private HGSharedParameterETIMClass _name;
        private StorageType _storageType;
        
        public HGSharedParameterETIMClass Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Computed on every read from the current _name, so it follows any later change to Name.
        /// </summary>
        public string NameString => _name.GetDescription();
        
        public StorageType StorageType
        {
            get => _storageType;
            set => _storageType = value;
        }

        public EnumerateParameter(HGSharedParameterETIMClass name, StorageType storageType)
        {
            this._name = name;
            this._storageType = storageType;
        }
    }
}
