/*
 * Adapts a command-bar control or a whole command bar to OfficeCommandControl for the handler,
 * keeping the given parent.
 */
using Office = Microsoft.Office.Core;

namespace AddinImpl.MAPI
{
    public class ToolbarCommandControl : OfficeCommandControl
    {
        string myID;
        object myParent;

        public ToolbarCommandControl(Office.CommandBarControl ctrl, object parent)
        {
            // A control's ID is its Tag, which ToolbarExplorer.CreateControl sets to the
            // definition ID.
            myID = ctrl.Tag;
            myParent = parent;
        }

		public ToolbarCommandControl(Office.CommandBar ctrl, object parent)
		{
			// A whole bar is identified by its Name, which GetToolbar sets from the toolbar
			// definition's label.
			myID = ctrl.Name;
			myParent = parent;
		}

        public override string ID
        {
            get { return myID; }
        }

        public override object ParentContainer
        {
            get { return myParent; }
        }
    }
}
