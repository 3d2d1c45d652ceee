/*
 * Describes Outlook user-defined fields in three layers: a name and type, that pair plus a text
 * value, and that pair plus a folder field format. Copy constructors copy only the fields the
 * target layer has. Hash codes combine the name, the type and, where present, the format.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
    public class UserDefinedFieldDefinition
    {
        private string myPropName;
        private OlUserPropertyType myType;

        public UserDefinedFieldDefinition(string propName, OlUserPropertyType type)
        {
            PropertyName = propName;
            Type = type;
        }
        //copy constructor
        public UserDefinedFieldDefinition(UserDefinedFieldDefinition userField)
        {
            PropertyName = userField.PropertyName;
            Type = userField.Type;
        }

        public string PropertyName
        {
            get { return myPropName; }
            set { myPropName = value; }
        }

        public OlUserPropertyType Type
        {
            get { return myType; }
            set { myType = value; }
        }


        public override int GetHashCode()
        {
            // Combines name and type with XOR; a null name makes this throw.
            return (myPropName.GetHashCode() ^ myType.GetHashCode());
        }
    }

    public class UserDefinedFieldValue : UserDefinedFieldDefinition
    {
        public UserDefinedFieldValue(UserDefinedFieldDefinition userDef, string value)
            :
            base(userDef)
        {
            Text = value;
        }

        /// <summary>
        /// In MAPIFolderWrapper's item filter, a Text equal to ourExistsTag means the property
        /// exists and any other text is matched for equality. Text is also the value written to
        /// item properties.
        /// </summary>
        public string Text { get; set; }
    }

    public class FolderUserDefinedFieldDefinition : UserDefinedFieldDefinition
    {
        private object myfieldFormat;

        public FolderUserDefinedFieldDefinition(object fieldFormat, string propName, OlUserPropertyType type)
            : base(propName, type)
        {
            FieldFormat = fieldFormat;
        }
        //copy constructor
        public FolderUserDefinedFieldDefinition(FolderUserDefinedFieldDefinition userField)
            :base(userField)
        {
            FieldFormat = userField.FieldFormat;
        }
        //copy constructor
        public FolderUserDefinedFieldDefinition(object fieldFormat, UserDefinedFieldDefinition userField)
            :
            base(userField)
        {
            FieldFormat = fieldFormat;
        }

        /// <summary>
        /// The overload chosen decides the format. A FolderUserDefinedFieldDefinition argument
        /// picks the copy constructor above and keeps its format. A plain definition or a
        /// UserDefinedFieldValue lands here with no format.
        /// </summary>
        public FolderUserDefinedFieldDefinition(UserDefinedFieldDefinition userField)
            :
            base(userField)
        {
            FieldFormat = null;
        }

        /// <summary>
        /// A null format is passed to Outlook as Type.Missing when the folder property is added.
        /// </summary>
        public object FieldFormat
        {
            get { return (myfieldFormat); }
            set { myfieldFormat = value; }
        }

        public override int GetHashCode()
        {
            // A null (default) format, as the single-definition constructor leaves it, adds nothing.
            return base.GetHashCode() ^ (myfieldFormat == null ? 0 : myfieldFormat.GetHashCode());
        }
    }
}
