/*
 * Extends a folder field definition with a column label and alignment, and compares or copies
 * these against an Outlook view ColumnFormat. Equals matches a ColumnFormat on alignment, label
 * and field format, and Fill writes the same three values into one.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
    public class ViewColumnDefinition : FolderUserDefinedFieldDefinition
    {
        private string myDisplayName;
        private OlAlign myAlign;

        public ViewColumnDefinition(string displayName, OlAlign align, object fieldFormat, string propName, OlUserPropertyType type)
            :base(fieldFormat, propName, type)
        {
            DisplayName = displayName;
            Align = align;
        }
        //copy constructor
        public ViewColumnDefinition(ViewColumnDefinition userField)
            :base(userField)
        {
            DisplayName = userField.DisplayName;
            Align = userField.Align;
        }
        //copy constructor
        public ViewColumnDefinition(string displayName, OlAlign align, FolderUserDefinedFieldDefinition userField)
            :
            base(userField)
        {
            DisplayName = displayName;
            Align = align;
        }
        //copy constructor
        public ViewColumnDefinition(string displayName, OlAlign align, object fieldFormat, UserDefinedFieldDefinition userField)
            :
            base(fieldFormat, userField)
        {
            DisplayName = displayName;
            Align = align;
        }

        public string DisplayName
        {
            get { return (myDisplayName); }
            set { myDisplayName = value; }
        }

        public OlAlign Align
        {
            get { return (myAlign); }
            set { myAlign = value; }
        }

        public override bool Equals(Object obj)
        { 
            ColumnFormat format = obj as ColumnFormat;
            if(format != null)
            {
                // Label is compared with DisplayName case-sensitively, and FieldFormat is unboxed
                // to int, so it must hold a boxed int here.
                return (Align == format.Align && String.Compare(DisplayName, format.Label) == 0 && (int)FieldFormat  == format.FieldFormat);
            }
            
            // Anything but a ColumnFormat falls back to Object.Equals, which is reference equality
            // because the base definitions do not override it.
            return base.Equals(obj);
        }

        public static bool operator ==(ViewColumnDefinition x, ColumnFormat y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(ViewColumnDefinition x, ColumnFormat y)
        {
            return !x.Equals(y);
        }

        public override int GetHashCode()
        {
            // Adds label and alignment to the base hash; a null DisplayName makes this throw.
            return (base.GetHashCode() ^ myDisplayName.GetHashCode() ^ myAlign.GetHashCode());
        }

        public void Fill(ColumnFormat olFormat)
        {
            try
            {
                olFormat.Label = DisplayName;
                // Convert.ToInt32 turns a null format into 0. A failing step is swallowed and
                // earlier writes stay: if the format cannot be converted, Label is already set but
                // Align keeps its old value.
                olFormat.FieldFormat = Convert.ToInt32(FieldFormat);
                olFormat.Align = Align;
            }
            catch (Exception)
            {
            }
        }
    }
}
