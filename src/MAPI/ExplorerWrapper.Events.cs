using System;
using Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
	/// <summary>
	/// The event wiring of <see cref="ExplorerWrapper"/>.
	/// </summary>
	public partial class ExplorerWrapper
	{
        /// <summary>
        /// Attaches (true) or detaches (false) the explorer's SelectionChange, FolderSwitch,
        /// BeforeItemPaste and Close events. Close is reached through
        /// <see cref="ExplorerEvents_10_Event"/>, since the explorer also has a Close method.
        /// </summary>
        /// <param name="subscribe">true to attach, false to detach.</param>
        private void Subscribe(bool subscribe)
        {
            ExplorerEvents_10_Event events = Explorer as ExplorerEvents_10_Event;
            if (events == null)
            {
                return;
            }

            if (subscribe)
            {
                events.SelectionChange += new ExplorerEvents_10_SelectionChangeEventHandler(Explorer_SelectionChange);
                events.FolderSwitch += new ExplorerEvents_10_FolderSwitchEventHandler(Explorer_FolderSwitch);
                events.BeforeItemPaste += new ExplorerEvents_10_BeforeItemPasteEventHandler(Explorer_BeforeItemPaste);
                events.Close += new ExplorerEvents_10_CloseEventHandler(Explorer_Close);
            }
            else
            {
                events.SelectionChange -= new ExplorerEvents_10_SelectionChangeEventHandler(Explorer_SelectionChange);
                events.FolderSwitch -= new ExplorerEvents_10_FolderSwitchEventHandler(Explorer_FolderSwitch);
                events.BeforeItemPaste -= new ExplorerEvents_10_BeforeItemPasteEventHandler(Explorer_BeforeItemPaste);
                events.Close -= new ExplorerEvents_10_CloseEventHandler(Explorer_Close);
            }
        }
	}
}
