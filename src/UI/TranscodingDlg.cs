/*
 * Shows and saves the settings for transcoding live TV, all kept in Properties.Settings.Default.
 * The constructor loads the stored values into the controls, and OK writes them back and saves
 * them. The static Transcoder property reads the saved settings directly, so it reflects only what
 * has been saved and never unsaved changes in an open dialog.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using AddinImpl.Utils;
using Mobile = DVBLink.Mobile;
using Properties = DVBLink_for_Outlook.Properties;

namespace AddinImpl.UI
{
    /// <summary>
    /// Watch settings: whether live TV is transcoded, and the picture size, bitrate and audio
    /// language of the transcoded stream. OK stores the choice in the settings; Cancel changes
    /// nothing.
    /// </summary>
    public class TranscodingDlg : BaseForm
    {
        private CheckBox myTranscodingCheckBox;
        private NumericUpDown myWidthNumeric;
        private NumericUpDown myHeightNumeric;
        private NumericUpDown myBitrateNumeric;
        private ComboBox myAudioComboBox;
        private Button myOkButton;
        private Button myCancelButton;
        /// <summary>
        /// The combo box items match this array index for index, so a selection maps back to a
        /// two-letter language code.
        /// </summary>
        private CultureInfo[] myLanguages;

        /// <summary>
        /// The stored transcoder for live TV, or null when transcoding is off.
        /// </summary>
        public static Mobile.Transcoder Transcoder
        {
            get
            {
                Properties.Settings settings = Properties.Settings.Default;
                // When transcoding is off, the stored size, bitrate and language are ignored.
                if (!settings.TranscoderEnabled)
                {
                    return null;
                }
                // A new object is built on every read.
                return new Mobile.Transcoder
                {
                    Width = settings.TranscoderWidth,
                    Height = settings.TranscoderHeight,
                    Bitrate = settings.TranscoderBitrate,
                    AudioTrack = settings.TranscoderAudioTrack
                };
            }
        }

        /// <summary>
        /// Shows the stored settings.
        /// </summary>
        public TranscodingDlg()
        {
            InitializeComponent();
            Properties.Settings settings = Properties.Settings.Default;
            myTranscodingCheckBox.Checked = settings.TranscoderEnabled;
            // Stored values are clamped first, because setting Value outside Minimum..Maximum
            // throws ArgumentOutOfRangeException.
            myWidthNumeric.Value = _Clamp(myWidthNumeric, settings.TranscoderWidth);
            myHeightNumeric.Value = _Clamp(myHeightNumeric, settings.TranscoderHeight);
            myBitrateNumeric.Value = _Clamp(myBitrateNumeric, settings.TranscoderBitrate);
            // The index is -1 when the stored code matches no language, which leaves nothing
            // selected; OK then keeps the stored code.
            myAudioComboBox.SelectedIndex = Array.FindIndex(myLanguages, c => c.TwoLetterISOLanguageName == settings.TranscoderAudioTrack);
        }

        private void InitializeComponent()
        {
            myTranscodingCheckBox = new CheckBox { Name = "transcodingCheckBox", Text = "Transcode live TV", Location = new Point(12, 12), AutoSize = true };
            myWidthNumeric = _AddNumeric("width", "Width:", 44, 10000);
            myHeightNumeric = _AddNumeric("height", "Height:", 74, 10000);
            myBitrateNumeric = _AddNumeric("bitrate", "Bitrate:", 104, 100000);

            // Neutral cultures give the ISO 639-1 language codes that the server expects.
            myLanguages = SysHelpers.GetLanguageByIso6391().ToArray();
            myAudioComboBox = new ComboBox { Name = "audioComboBox", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 134), Width = 200 };
            foreach (CultureInfo language in myLanguages)
            {
                myAudioComboBox.Items.Add(language.EnglishName);
            }
            Controls.Add(new Label { Name = "audioLabel", Text = "Audio language:", Location = new Point(12, 137), AutoSize = true });

            myOkButton = new Button { Name = "okButton", Text = "OK", Location = new Point(154, 176) };
            myOkButton.Click += OkButton_Click;
            myCancelButton = new Button { Name = "cancelButton", Text = "Cancel", Location = new Point(235, 176), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { myTranscodingCheckBox, myAudioComboBox, myOkButton, myCancelButton });
            InitDialog("TranscodingDlg", "Watch Settings", new Size(322, 211), myOkButton, myCancelButton);
        }

        private NumericUpDown _AddNumeric(string name, string label, int y, int maximum)
        {
            Controls.Add(new Label { Name = name + "Label", Text = label, Location = new Point(12, y + 3), AutoSize = true });
            // Minimum keeps its default of 0, so each field accepts 0 up to the given maximum.
            NumericUpDown numeric = new NumericUpDown { Name = name + "Numeric", Location = new Point(110, y), Width = 100, Maximum = maximum };
            Controls.Add(numeric);
            return numeric;
        }

        private static decimal _Clamp(NumericUpDown numeric, int value)
        {
            // With a maximum of 10000, a stored 20000 becomes 10000 and -5 becomes 0.
            return Math.Min(numeric.Maximum, Math.Max(numeric.Minimum, value));
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.TranscoderEnabled = myTranscodingCheckBox.Checked;
            settings.TranscoderWidth = (int)myWidthNumeric.Value;
            settings.TranscoderHeight = (int)myHeightNumeric.Value;
            settings.TranscoderBitrate = (int)myBitrateNumeric.Value;
            // With no language chosen, the stored audio track is left unchanged.
            if (myAudioComboBox.SelectedIndex >= 0)
            {
                settings.TranscoderAudioTrack = myLanguages[myAudioComboBox.SelectedIndex].TwoLetterISOLanguageName;
            }
            // Without Save, the changed values would last only for the current session.
            settings.Save();
            DialogResult = DialogResult.OK;
        }
    }
}
