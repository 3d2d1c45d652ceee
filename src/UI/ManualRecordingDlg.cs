/*
 * Lets the user edit the manual part of a schedule in a modal dialog. The constructor builds the
 * controls and then fills them from schedule.Manual. OkButton_Click writes every field back into
 * that same ManualSchedule object and closes with OK. The start time goes through
 * ProcessListingData.ToUTC and is shown in local time, and OK converts it back the other way. The
 * days of the week are kept as a bit mask in which bit i is DayOfWeek i.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using AddinImpl.Processor;
using DVBLink.Mobile;

namespace AddinImpl.UI
{
    /// <summary>
    /// Edits a manual recording: channel, title, local start, duration, the week days it repeats
    /// on and how many recordings to keep. OK writes them into the schedule's manual part.
    /// </summary>
    public class ManualRecordingDlg : BaseForm
    {
        private ComboBox myChannelComboBox;
        private TextBox myTitleTextBox;
        private DateTimePicker myStartDatePicker;
        private DateTimePicker myStartTimePicker;
        private NumericUpDown myDurationNumeric;
        private CheckBox[] myDayCheckBoxes; // index = bit of DayMask, Sunday first
        private NumericUpDown myRecordingsToKeepNumeric;
        private Button myOkButton;
        private Button myCancelButton;
        /// <summary>
        /// The combo box items match this list index for index, so a selected index maps straight
        /// to a channel's EpgChannelID.
        /// </summary>
        private Channels myChannels;

        /// <summary>
        /// The edited schedule; its manual part holds the choice after OK.
        /// </summary>
        public Schedule Schedule { get; private set; }

        /// <summary>
        /// Shows the manual part of the schedule; the channel is chosen from the channels given.
        /// </summary>
        public ManualRecordingDlg(Schedule schedule, Channels channels)
        {
            Schedule = schedule;
            // A null list becomes an empty one, so the loop and FindIndex below still run and the
            // combo box is left empty.
            myChannels = channels == null ? new Channels() : channels;
            InitializeComponent();

            ManualSchedule manual = schedule.Manual;
            foreach (Channel chan in myChannels)
            {
                myChannelComboBox.Items.Add(chan.Name);
            }
            // FindIndex gives -1 when the schedule's channel is not in the list, which leaves
            // nothing selected; OK then keeps the old ChannelID.
            myChannelComboBox.SelectedIndex = myChannels.FindIndex(c => c.EpgChannelID == manual.ChannelID);
            myTitleTextBox.Text = manual.Title;
            DateTime start = DateTime.SpecifyKind(ProcessListingData.ToUTC(manual.StartTime), DateTimeKind.Utc).ToLocalTime();
            myStartDatePicker.Value = start;
            myStartTimePicker.Value = start;
            // Duration is stored in seconds and shown in whole minutes, limited to 1..1440: 5400 s
            // shows as 90, and 30 s gives 0, which is raised to 1.
            myDurationNumeric.Value = Math.Min(myDurationNumeric.Maximum, Math.Max(myDurationNumeric.Minimum, manual.Duration / 60));
            for (int i = 0; i < myDayCheckBoxes.Length; i++)
            {
                // Bit i matches DayOfWeek i, with Sunday as 0, so a mask of 3 checks Sunday and
                // Monday.
                myDayCheckBoxes[i].Checked = (manual.DayMask & (1 << i)) != 0;
            }
            // Negative values show as 0, and values above 100 show as 100.
            myRecordingsToKeepNumeric.Value = Math.Min(myRecordingsToKeepNumeric.Maximum, Math.Max(0, manual.RecordingsToKeep));
        }

        /// <summary>
        /// The day boxes sit in two rows, Sunday to Wednesday and then Thursday to Saturday,
        /// labelled by AbbreviatedDayNames, which also starts at Sunday.
        /// </summary>
        private void InitializeComponent()
        {
            myChannelComboBox = _AddRow(new ComboBox { Name = "channelComboBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 }, "Channel:", 12);
            myTitleTextBox = _AddRow(new TextBox { Name = "titleTextBox", Width = 220 }, "Title:", 42);
            myStartDatePicker = _AddRow(new DateTimePicker { Name = "startDatePicker", Format = DateTimePickerFormat.Short, Width = 120 }, "Start:", 72);
            myStartTimePicker = new DateTimePicker { Name = "startTimePicker", Format = DateTimePickerFormat.Time, ShowUpDown = true, Location = new Point(250, 72), Width = 90 };
            Controls.Add(myStartTimePicker);
            myDurationNumeric = _AddRow(new NumericUpDown { Name = "durationNumeric", Minimum = 1, Maximum = 1440, Width = 80 }, "Duration (min):", 102);

            Controls.Add(new Label { Name = "repeatLabel", Text = "Repeat on:", Location = new Point(12, 135), AutoSize = true });
            myDayCheckBoxes = new CheckBox[7];
            string[] dayNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
            for (int i = 0; i < myDayCheckBoxes.Length; i++)
            {
                myDayCheckBoxes[i] = new CheckBox
                {
                    Name = ((DayOfWeek)i).ToString().ToLowerInvariant() + "CheckBox",
                    Text = dayNames[i],
                    Location = new Point(120 + (i % 4) * 60, 132 + (i / 4) * 26),
                    Width = 58
                };
                Controls.Add(myDayCheckBoxes[i]);
            }
            myRecordingsToKeepNumeric = _AddRow(new NumericUpDown { Name = "recordingsToKeepNumeric", Maximum = 100, Width = 80 }, "Keep (0 = all):", 190);

            myOkButton = new Button { Name = "okButton", Text = "OK", Location = new Point(186, 228) };
            myOkButton.Click += OkButton_Click;
            myCancelButton = new Button { Name = "cancelButton", Text = "Cancel", Location = new Point(267, 228), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { myOkButton, myCancelButton });
            InitDialog("ManualRecordingDlg", "Manual Recording", new Size(354, 263), myOkButton, myCancelButton);
        }

        private T _AddRow<T>(T control, string label, int y) where T : Control
        {
            // The label is placed three pixels lower than its control so the two texts line up.
            Controls.Add(new Label { Name = control.Name + "Label", Text = label, Location = new Point(12, y + 3), AutoSize = true });
            control.Location = new Point(120, y);
            Controls.Add(control);
            return control;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            ManualSchedule manual = Schedule.Manual;
            if (myChannelComboBox.SelectedIndex >= 0)
            {
                manual.ChannelID = myChannels[myChannelComboBox.SelectedIndex].EpgChannelID;
            }
            manual.Title = myTitleTextBox.Text;
            // The date comes from one picker and the time of day from the other.
            DateTime start = myStartDatePicker.Value.Date + myStartTimePicker.Value.TimeOfDay;
            // This reverses the conversion done in the constructor.
            manual.StartTime = ProcessListingData.FromUTC(DateTime.SpecifyKind(start, DateTimeKind.Local).ToUniversalTime());
            // Minutes are turned back into seconds.
            manual.Duration = (int)myDurationNumeric.Value * 60;
            int dayMask = 0;
            for (int i = 0; i < myDayCheckBoxes.Length; i++)
            {
                if (myDayCheckBoxes[i].Checked)
                {
                    dayMask |= 1 << i;
                }
            }
            manual.DayMask = dayMask; // 0 records once
            manual.RecordingsToKeep = (int)myRecordingsToKeepNumeric.Value;
            DialogResult = DialogResult.OK;
        }
    }
}
