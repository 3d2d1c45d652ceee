using System;
using System.Collections.Generic;
using AddinImpl.MAPI;

namespace AddinImpl
{
    /// <summary>
    /// One ribbon or toolbar control: the command it runs, its control id and the refresh scope
    /// that invalidates it.
    /// </summary>
    public class CMDType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CMDType"/> class.
        /// </summary>
        /// <param name="cmd">The command name DynamicHandler switches on.</param>
        /// <param name="ribbonCommand">The control id in the ribbon XML (the toolbar control's Tag).</param>
        /// <param name="method">The refresh scope the control belongs to.</param>
        public CMDType(string cmd, string ribbonCommand, InvalidateMethod method)
        {
            CMD = cmd;
            RibbonCommand = ribbonCommand;
            Method = method;
        }

        /// <summary>
        /// Gets the command name, for example "RecordSerie".
        /// </summary>
        public string CMD { get; private set; }

        /// <summary>
        /// Gets the control id in the ribbon XML, for example "btnRecordSerie".
        /// </summary>
        public string RibbonCommand { get; private set; }

        /// <summary>
        /// Gets the refresh scope: SELECTION for controls whose state follows the selected items,
        /// FOLDER for those that follow the current folder (its channel), EXPLORER for the rest.
        /// </summary>
        public InvalidateMethod Method { get; private set; }
    }

    /// <summary>
    /// Maps the control ids of the ribbon XML (Microsoft.Outlook.Explorer.xml,
    /// Microsoft.Outlook.2007Explorer.xml and Microsoft.Outlook.Appointment.xml) to the commands
    /// DynamicHandler runs, and the drop-down values to their item ids.
    /// </summary>
    /// <remarks>
    /// The explorer ribbon and the 2007 toolbars use "btn" + command (buttons) and "dd" + command
    /// (drop-downs); the appointment ribbon puts "Appt" after that prefix, so every control id is
    /// unique across both ribbons. A drop-down item id is the control id, '_' and the value, for
    /// example "ddNrOfRecordings_5" or "ddApptOnlyNew_True".
    /// </remarks>
    public static class CMD
    {
        private const string ourButtonPrefix = "btn";
        private const string ourDropDownPrefix = "dd";
        private const string ourAppointmentInfix = "Appt";
        private const char ourItemSeparator = '_';

        /// <summary>
        /// Every control id of the ribbons and toolbars, with its command.
        /// </summary>
        public static Dictionary<string, CMDType> ourCommands = CreateCommands();

        private static Dictionary<string, CMDType> CreateCommands()
        {
            Dictionary<string, CMDType> result = new Dictionary<string, CMDType>();

            // Settings and full resyncs do not depend on what is shown.
            AddCommand(result, ourButtonPrefix, "DVBLinkConfig", InvalidateMethod.EXPLORER);
            AddCommand(result, ourButtonPrefix, "WatchSettings", InvalidateMethod.EXPLORER);
            AddCommand(result, ourButtonPrefix, "Resync", InvalidateMethod.EXPLORER);
            AddCommand(result, ourButtonPrefix, "ResyncHigh", InvalidateMethod.EXPLORER);

            // These act on the first key, which in an explorer is the current folder's channel.
            AddCommand(result, ourButtonPrefix, "ResyncHighChannel", InvalidateMethod.FOLDER);
            AddCommand(result, ourButtonPrefix, "RecordManual", InvalidateMethod.FOLDER);

            // Enabled state, label or selected item follow the selected items.
            AddCommand(result, ourButtonPrefix, "Watch", InvalidateMethod.SELECTION);
            AddCommand(result, ourButtonPrefix, "Record", InvalidateMethod.SELECTION);
            AddCommand(result, ourButtonPrefix, "RecordSerie", InvalidateMethod.SELECTION);
            AddCommand(result, ourDropDownPrefix, "NrOfRecordings", InvalidateMethod.SELECTION);
            AddCommand(result, ourDropDownPrefix, "OnlyNew", InvalidateMethod.SELECTION);
            AddCommand(result, ourDropDownPrefix, "RecordAnyTime", InvalidateMethod.SELECTION);
            AddCommand(result, ourButtonPrefix, "ScheduleCancel", InvalidateMethod.SELECTION);
            AddCommand(result, ourButtonPrefix, "RecordingCancel", InvalidateMethod.SELECTION);
            AddCommand(result, ourButtonPrefix, "RecordingDelete", InvalidateMethod.SELECTION);

            return result;
        }

        /// <summary>
        /// Adds the explorer control ("btnRecord") and the appointment control ("btnApptRecord")
        /// of one command.
        /// </summary>
        private static void AddCommand(Dictionary<string, CMDType> commands, string prefix, string cmd, InvalidateMethod method)
        {
            string explorerID = prefix + cmd;
            string appointmentID = prefix + ourAppointmentInfix + cmd;
            commands.Add(explorerID, new CMDType(cmd, explorerID, method));
            commands.Add(appointmentID, new CMDType(cmd, appointmentID, method));
        }

        /// <summary>
        /// The command of a ribbon or toolbar control.
        /// </summary>
        public static string TranslateRibbonID(OfficeCommandControl control)
        {
            return TranslateRibbonID(control.ID);
        }

        /// <summary>
        /// The command of a control id; an id that is no command (a tab, a bar name) is returned
        /// unchanged.
        /// </summary>
        public static string TranslateRibbonID(string ribbonID)
        {
            CMDType cmd;
            if (ribbonID != null && ourCommands.TryGetValue(ribbonID, out cmd))
            {
                return cmd.CMD;
            }
            return ribbonID;
        }

        /// <summary>
        /// The item id of a number in a drop-down, for example "ddNrOfRecordings_5".
        /// </summary>
        public static string TranslateLabelID(OfficeCommandControl control, int value)
        {
            return control.ID + ourItemSeparator + value.ToString();
        }

        /// <summary>
        /// The item id of a yes/no choice in a drop-down, for example "ddOnlyNew_True".
        /// </summary>
        public static string TranslateLabelID(OfficeCommandControl control, bool value)
        {
            return control.ID + ourItemSeparator + value.ToString();
        }

        /// <summary>
        /// The number of an item id made by <see cref="TranslateLabelID(OfficeCommandControl, int)"/>.
        /// </summary>
        public static int LabelID2Int(OfficeCommandControl control, string id)
        {
            return int.Parse(LabelValue(control, id));
        }

        /// <summary>
        /// The choice of an item id made by <see cref="TranslateLabelID(OfficeCommandControl, bool)"/>.
        /// </summary>
        public static bool LabelID2Bool(OfficeCommandControl control, string id)
        {
            return bool.Parse(LabelValue(control, id));
        }

        /// <summary>
        /// The part of an item id after the control id and the separator.
        /// </summary>
        private static string LabelValue(OfficeCommandControl control, string id)
        {
            string prefix = control.ID + ourItemSeparator;
            if (id.StartsWith(prefix, StringComparison.Ordinal))
            {
                return id.Substring(prefix.Length);
            }
            return id;
        }
    }
}
