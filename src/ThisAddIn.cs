using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using AddinImpl;
using AddinImpl.MAPI;
using AddinImpl.MAPI.Extensibility;
using AddinImpl.MAPI.Version;
using AddinImpl.Utils;

namespace DVBLink_for_Outlook
{
    /// <summary>
    /// The add-in as Outlook loads it: owns the handler, the ribbon object, the explorer (toolbar)
    /// wrappers and the inspector wrappers, and keeps the settings of each Outlook profile.
    /// </summary>
    public partial class ThisAddIn
    {
        private static DynamicHandler ourHandler;

        /// <summary>
        /// Names the profile's settings backup (My Documents) and channel backup (%TEMP%); one key
        /// per Outlook profile.
        /// </summary>
        public static string ourSettingKey;

        private RibbonAddin myRibbon;
        private ToolbarDictionary myToolbars;
        private InspectorWrapperDictionary myInspectorWrappers;
        // Kept in fields so the collections, and with them their events, stay alive.
        private Outlook.Explorers myExplorers;
        private Outlook.Inspectors myInspectors;
        private OlVersion myVersion;
        private bool myStarted;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThisAddIn"/> class for Outlook's application
        /// and makes it <see cref="Globals.ThisAddIn"/>.
        /// </summary>
        /// <param name="application">The Outlook application that loads the add-in.</param>
        public ThisAddIn(Outlook.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }

        /// <summary>
        /// Gets the Outlook application.
        /// </summary>
        public Outlook.Application Application { get; private set; }

        /// <summary>
        /// Gets the handler of the ribbon callbacks, toolbar and explorer events; null until the
        /// ribbon is asked for or the add-in starts, and again after it has closed.
        /// </summary>
        public static DynamicHandler Handler
        {
            get { return ourHandler; }
        }

        /// <summary>
        /// Outlook asks for the ribbon before the add-in starts: makes the handler when there is
        /// none yet, and tells whether there is one.
        /// </summary>
        public static bool OnRibbonInit()
        {
            if (ourHandler == null && Globals.ThisAddIn != null)
            {
                Globals.ThisAddIn.InitSettingKey();
                ourHandler = new DynamicHandler(Globals.ThisAddIn.Application);
            }
            return ourHandler != null;
        }

        /// <summary>
        /// Gives Outlook the ribbon object; its GetCustomUI and callbacks go to the handler.
        /// </summary>
        public Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            if (myRibbon == null)
            {
                myRibbon = new RibbonAddin();
            }
            return myRibbon;
        }

        /// <summary>
        /// Outlook's start-up of the add-in: restores the profile's settings, makes the handler,
        /// joins its invalidations to the ribbon and the toolbars, and wraps every explorer (now and
        /// new) and every new inspector.
        /// </summary>
        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            _Startup();
        }

        private void _Startup()
        {
            try
            {
                InitSettingKey();
                new BackupRestoreConfiguration().ProfileRestore();
                myStarted = true;

                OnRibbonInit();
                CreateRibbonExtensibilityObject();
                myVersion = new OutlookVersion(Application.Version).Version;
                myToolbars = new ToolbarDictionary();
                myInspectorWrappers = new InspectorWrapperDictionary();

                InvalidateControl invalidate = new InvalidateControl(myRibbon.InvalidateControl);
                invalidate += new InvalidateControl(myToolbars.InvalidateControl);
                ourHandler.InvalidateDelegate = invalidate;

                myExplorers = Application.Explorers;
                foreach (Outlook.Explorer explorer in myExplorers)
                {
                    myToolbars.Wrap(explorer, myVersion);
                }
                myExplorers.NewExplorer += new Outlook.ExplorersEvents_NewExplorerEventHandler(Explorers_NewExplorer);

                myInspectors = Application.Inspectors;
                myInspectors.NewInspector += new Outlook.InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "Startup");
            }
        }

        /// <summary>
        /// Outlook's shutdown of the add-in; running it twice, or after
        /// <see cref="ThisAddIn_Exit"/>, does no harm.
        /// </summary>
        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Called when the last explorer closes; closes the add-in as Outlook's shutdown does.
        /// </summary>
        public void ThisAddIn_Exit()
        {
            Close();
        }

        /// <summary>
        /// Closes the handler (providers, timer, tray icon), disposes the wrappers and the ribbon,
        /// detaches the events and backs up the profile's settings. Each part is dropped once done,
        /// so a second call does nothing.
        /// </summary>
        private void Close()
        {
            try
            {
                if (ourHandler != null)
                {
                    ourHandler.InvalidateDelegate = null;
                    ourHandler.OnClose();
                    ourHandler = null;
                }

                if (myExplorers != null)
                {
                    myExplorers.NewExplorer -= new Outlook.ExplorersEvents_NewExplorerEventHandler(Explorers_NewExplorer);
                    myExplorers = null;
                }
                if (myInspectors != null)
                {
                    myInspectors.NewInspector -= new Outlook.InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);
                    myInspectors = null;
                }

                if (myInspectorWrappers != null)
                {
                    // Copies first: a closing inspector wrapper removes itself from the dictionary.
                    foreach (InspectorWrapper wrapper in new List<InspectorWrapper>(myInspectorWrappers.Values))
                    {
                        wrapper.Dispose();
                    }
                    myInspectorWrappers = null;
                }
                if (myToolbars != null)
                {
                    foreach (ToolbarExplorer wrapper in new List<ToolbarExplorer>(myToolbars.Values))
                    {
                        wrapper.Dispose();
                    }
                    myToolbars = null;
                }

                if (myRibbon != null)
                {
                    myRibbon.Dispose();
                    myRibbon = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "Shutdown");
            }

            // Only a started add-in restored the profile's settings, so only it backs them up.
            if (myStarted)
            {
                myStarted = false;
                new BackupRestoreConfiguration().ProfileBackup();
            }
        }

        /// <summary>
        /// Sets <see cref="ourSettingKey"/> from the current Outlook profile's name.
        /// </summary>
        private void InitSettingKey()
        {
            try
            {
                ourSettingKey = "DVBLinkForOutlook_" + Application.Session.CurrentProfileName;
            }
            catch (Exception ex)
            {
                ourSettingKey = "DVBLinkForOutlook";
                Logger.Log(ex, "Profile");
            }
        }

        private void Explorers_NewExplorer(Outlook.Explorer explorer)
        {
            try
            {
                myToolbars.Wrap(explorer, myVersion);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "NewExplorer");
            }
        }

        private void Inspectors_NewInspector(Outlook.Inspector inspector)
        {
            try
            {
                // Only appointments get a wrapper; AddWrapper ignores the null of other items.
                myInspectorWrappers.AddWrapper(InspectorWrapper.GetWrapperFor(inspector));
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "NewInspector");
            }
        }
    }

    /// <summary>
    /// Access to the add-in object, as Visual Studio's Office tooling provides it.
    /// </summary>
    public static class Globals
    {
        private static ThisAddIn ourThisAddIn;

        /// <summary>
        /// Gets the add-in object; set by its constructor.
        /// </summary>
        public static ThisAddIn ThisAddIn
        {
            get { return ourThisAddIn; }
            internal set { ourThisAddIn = value; }
        }
    }
}
