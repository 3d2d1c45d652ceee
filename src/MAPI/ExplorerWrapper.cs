using System;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using DVBLink_for_Outlook;
using AddinImpl.MAPI;
using AddinImpl.Processor;

namespace AddinImpl.MAPI
{
	/// <summary>
	/// An Explorer wrapper.  This can be wrapped for identification and the unwrapping
	/// done when no longer required.
	/// </summary>
	public partial class ExplorerWrapper : IDisposable
	{
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		public Guid ID { get; private set; }

        /// <summary>
        /// Gets the explorer.
        /// </summary>
		/// <value>
		/// The explorer.
		/// </value>
		public Explorer Explorer { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExplorerWrapper"/> class.
        /// </summary>
        /// <param name="outlookExplorer">The outlook explorer.</param>
        public ExplorerWrapper(Explorer outlookExplorer)
        {
            ID = Guid.NewGuid();
            Explorer = outlookExplorer;
            // Events are attached as the wrapper is created and detached in Close, before the
            // explorer is released.
            Subscribe(true);
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public virtual void Close()
        {
            // A second Close, for example from Dispose after the Close event, does nothing.
            if (Explorer != null)
            {
                Subscribe(false);
                Marshal.ReleaseComObject(Explorer);
                Explorer = null;
            }
        }

        /// <summary>
        /// Occurs with this Explorer is closed.
        /// </summary>
        public event EventHandler Closed;


		/// <summary>
		/// Performs application-defined tasks associated with 
		/// freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public virtual void Dispose()
		{
			try
			{
				this.Close();
			}
			catch { }
		}

		/// <summary>
		/// Handles cut and paste etc.
		/// </summary>
		/// <param name="ClipboardContent">Content of the clipboard.</param>
		/// <param name="Target">The target.</param>
		/// <param name="Cancel">if set to <c>true</c> [cancel].</param>
		private void Explorer_BeforeItemPaste(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel)
		{
			ThisAddIn.Handler.OnBeforeItemPaste(ref ClipboardContent, Target, ref Cancel);
		}

        /// <summary>
        /// Handles the SelectionChange event of the Explorer control.
        /// </summary>
		private void Explorer_SelectionChange()
		{
			ThisAddIn.Handler.OnSelectionChange(this.Explorer);
		}

        /// <summary>
        /// Handles the FolderSwitch event of the Explorer control.
        /// </summary>
        private void Explorer_FolderSwitch()
		{
			ThisAddIn.Handler.OnFolderSwitch(this.Explorer);
		}

        /// <summary>
        /// Handles the Close event of the Explorer control.
        /// </summary>
        private void Explorer_Close()
        {
            // The explorer is released before listeners are told, so handlers of Closed see
            // Explorer as null.
            Close();
            OnClosed(EventArgs.Empty);
        }

        /// <summary>
        /// Called when [closed].
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnClosed(EventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, e);
            }
        }
	}

	/// <summary>
	/// A dictionary of explorer wrappers stored by ID.
	/// </summary>
	/// <typeparam name="TWrapper"></typeparam>
	public abstract class ExplorerDictionary<TWrapper>
		: Dictionary<Guid, TWrapper> where TWrapper : ExplorerWrapper
	{
		/// <summary>
		/// Wraps the specified new Explorer.
		/// </summary>
		/// <param name="newExplorer">The new Explorer.</param>
		/// <param name="outlookVersion">The outlook version.</param>
		public abstract void Wrap(Explorer newExplorer, AddinImpl.MAPI.Version.OlVersion outlookVersion);

		/// <summary>
		/// Adds an Explorer instance.
		/// </summary>
		/// <param name="explorer">The Explorer.</param>
		protected void AddExplorer(TWrapper explorer)
		{
			explorer.Closed += Explorer_Closed;
			// Indexer assignment replaces a wrapper already held under the same id instead of
			// throwing.
			this[explorer.ID] = explorer;
		}

        /// <summary>
        /// Handles the Closed event of the Explorer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Explorer_Closed(object sender, EventArgs e)
		{
			var expl = (ExplorerWrapper)sender;
			if (this.ContainsKey(expl.ID))
			{
				// The handler is only detached when this dictionary still holds the wrapper;
				// Remove is a no-op for an unknown id.
				expl.Closed -= Explorer_Closed;
			}
			Remove(expl.ID);
			// When the last explorer window closes, the add-in's exit handling runs.
			if (Count < 1)
			{
                DVBLink_for_Outlook.Globals.ThisAddIn.ThisAddIn_Exit();
			}
		}
	}
}
