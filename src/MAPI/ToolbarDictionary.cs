/*
 * Keeps one ToolbarExplorer per wrapped Outlook explorer and passes control refreshes on to all of
 * them.
 */
using AddinImpl.MAPI.Version;
using Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
    public class ToolbarDictionary : ExplorerDictionary<ToolbarExplorer>
    {
        public override void Wrap(Explorer newExplorer, OlVersion outlookVersion)
        {
            ToolbarExplorer wrapper = new ToolbarExplorer(newExplorer);
            // olUnknown is declared before ol2010, so an unrecognized version also gets toolbars
            // built here.
            if (outlookVersion < OlVersion.ol2010)
                wrapper.CreateToolbar();
            
            AddExplorer(wrapper);
        }

        public void InvalidateControl(string id)
        {
            foreach (ToolbarExplorer bar in this.Values)
            {
                bar.InvalidateControl(id);
            }
        }
    }
}
