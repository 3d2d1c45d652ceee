using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using DVBLink.Mobile;
using DVBLink_for_Outlook;

namespace AddinImpl.MAPI
{
    /// <summary>
    /// A program type to add to Outlook.
    /// </summary>
    public class EPGProgramType
    {
        /// <summary>
        /// The Program type.
        /// </summary>
        public enum ProgramType
        {
            /// <summary>
            /// <para>The program is part of a series.</para>
            /// </summary>
            Series,
            /// <summary>
            /// <para>The item is an EPG that is a record item.</para>
            /// </summary>
            Record,
            /// <summary>
            /// <para>The item is an EPG that is a Series item</para>
            /// </summary>
            RecordSeries,
            /// <summary>
            /// <para>The item is an  Manual schedule </para>
            /// </summary>
            ManualRecording,
            /// <summary>
            /// <para>The item is a recorded program.</para>
            /// </summary>
            RecordedProgram,
            /// <summary>
            /// <para>The record is in progress.</para>
            /// </summary>
            RecordingInProgress,
            /// <summary>
            /// <para>The record is in error.</para>
            /// </summary>
            RecordingError,
            /// <summary>
            /// <para>The record has been canceled.</para>
            /// </summary>
            RecordingCanceled,
            /// <summary>
            /// From here on the entries have no special meaning: each is a genre or flag whose name
            /// becomes the Outlook category name.
            /// </summary>
            HDTV,
            Premiere,
            Repeat,
            Action,
            Comedy,
            Documentary,
            Drama,
            Educational,
            Horror,
            Kids,
            Movie,
            Music,
            News,
            Reality,
            Romance,
            Scifi,
            Serial,
            Soap,
            Special,
            Sports,
            Thriller,
            Adult
        };
        /// <summary>
        /// Initializes a new instance of the <see cref="EPGProgramType" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="color">The color.</param>
        public EPGProgramType(ProgramType type, string name, OlCategoryColor color)
        {
            PrgType = type;
            TypeName = name;
            OlColor = color;
            AddedToOutlook = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EPGProgramType"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="color">The color.</param>
        public EPGProgramType(ProgramType type, OlCategoryColor color)
        {
            PrgType = type;
            // The enum name becomes the category name, for example ProgramType.Scifi gives
            // "Scifi".
            TypeName = type.ToString();
            OlColor = color;
            AddedToOutlook = false;
        }

        /// <summary>
        /// Gets or sets the type of the PRG.
        /// </summary>
        public ProgramType PrgType { get; set; }
        /// <summary>
        /// Gets or sets the name of the type.
        /// </summary>
        public string TypeName { get; set; }
        /// <summary>
        /// Gets or sets the color of the ol.
        /// </summary>
        public OlCategoryColor OlColor { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="EPGProgramType" /> is added.
        /// </summary>
        public bool AddedToOutlook { get; set; }
    }

    /// <summary>
    /// This contains all the program types to add to Outlook.
    /// </summary>
    public class EPGProgramTypeList : List<EPGProgramType>
    {
        /// <summary>
        /// The split array character.
        /// </summary>
        private string splitArrayChar = ";";
        /// <summary>
        /// The split array character plus space.
        /// </summary>
        private string splitArrayCharWithSpace = "; ";
        /// <summary>
        /// Initializes a new instance of the <see cref="EPGProgramTypeList"/> class.
        /// </summary>
        public EPGProgramTypeList()
        {
            Init();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Init()
        {
            // Each type must appear at most once because Find returns the first match; a type left
            // out would make BuildCategories skip it silently.
            Add(new EPGProgramType(EPGProgramType.ProgramType.Series, OlCategoryColor.olCategoryColorNone));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Record, OlCategoryColor.olCategoryColorDarkRed));
            Add(new EPGProgramType(EPGProgramType.ProgramType.RecordSeries, OlCategoryColor.olCategoryColorRed));
            Add(new EPGProgramType(EPGProgramType.ProgramType.ManualRecording, OlCategoryColor.olCategoryColorOrange));
            // Record and RecordedProgram share dark red, as do ManualRecording and
            // RecordingInProgress with orange, and Kids and Scifi with yellow; the categories are
            // still told apart by name.
            Add(new EPGProgramType(EPGProgramType.ProgramType.RecordedProgram, OlCategoryColor.olCategoryColorDarkRed));
            Add(new EPGProgramType(EPGProgramType.ProgramType.RecordingInProgress, OlCategoryColor.olCategoryColorOrange));
            Add(new EPGProgramType(EPGProgramType.ProgramType.RecordingError, OlCategoryColor.olCategoryColorNone));
            Add(new EPGProgramType(EPGProgramType.ProgramType.RecordingCanceled, OlCategoryColor.olCategoryColorDarkGray));
            Add(new EPGProgramType(EPGProgramType.ProgramType.HDTV, OlCategoryColor.olCategoryColorGray));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Premiere, OlCategoryColor.olCategoryColorPeach));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Repeat, OlCategoryColor.olCategoryColorGreen));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Action, OlCategoryColor.olCategoryColorTeal));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Comedy, OlCategoryColor.olCategoryColorOlive));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Documentary, OlCategoryColor.olCategoryColorBlue));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Drama, OlCategoryColor.olCategoryColorPurple));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Educational, OlCategoryColor.olCategoryColorMaroon));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Horror, OlCategoryColor.olCategoryColorBlack));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Kids, OlCategoryColor.olCategoryColorYellow));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Movie, OlCategoryColor.olCategoryColorDarkSteel));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Music, OlCategoryColor.olCategoryColorDarkGray));
            Add(new EPGProgramType(EPGProgramType.ProgramType.News, OlCategoryColor.olCategoryColorSteel));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Reality, OlCategoryColor.olCategoryColorDarkYellow));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Romance, OlCategoryColor.olCategoryColorDarkPeach));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Scifi, OlCategoryColor.olCategoryColorYellow));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Serial, OlCategoryColor.olCategoryColorDarkGreen));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Soap, OlCategoryColor.olCategoryColorDarkTeal));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Special, OlCategoryColor.olCategoryColorDarkOlive));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Sports, OlCategoryColor.olCategoryColorDarkBlue));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Thriller, OlCategoryColor.olCategoryColorDarkPurple));
            Add(new EPGProgramType(EPGProgramType.ProgramType.Adult, OlCategoryColor.olCategoryColorDarkMaroon));

        }

        /// <summary>
        /// Helper for creating the string.
        /// </summary>
        /// <param name="lstCur">The string list so far.</param>
        /// <param name="type">The program type.</param>
        /// <param name="remove">If true remove the type otherwise add it.</param>
        private void BuildCategories(List<string> lstCur, EPGProgramType.ProgramType type, bool remove = false)
        {
            // A type that is not in the list is ignored for both adding and removing.
            var findType = Find(type);
            if (findType != null)
            {
                if (remove)
                {
                    // List.Remove takes out only the first copy, so a category that appears twice
                    // keeps one copy.
                    lstCur.Remove(findType.TypeName);
                }
                else
                {
                    // The Outlook category is created before its name is used, so the item's text
                    // refers to a category that exists.
                    AddCategory(findType);
                    lstCur.Add(findType.TypeName);
                }
            }
        }

        /// <summary>
        /// Splits the specified string and then returns a list of them.
        /// </summary>
        /// <param name="curCat">The current category.</param>
        /// <returns>The split string now as list.</returns>
        private List<string> Split(string curCat)
        {
            // Both "; " and ";" are accepted as separators, for example "Record; Drama;News" gives
            // Record, Drama and News; a name with a leading space after other separators keeps
            // that space, and an empty string gives no entry.
            return new List<string>(curCat.Replace(splitArrayCharWithSpace, splitArrayChar).Split(new[] { splitArrayChar[0] }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Joins the specified list into a string.
        /// </summary>
        /// <param name="lst">The list of categories.</param>
        /// <returns>The string.</returns>
        private string Join(List<string> lst)
        {
            // Outlook's own separator "; " is used when joining, so the result reads like a
            // category list Outlook wrote.
            return string.Join(splitArrayCharWithSpace, lst.ToArray());

        }

        /// <summary>
        /// Removes all of the recording categories.
        /// </summary>
        /// <param name="curCat">The current cat.</param>
        /// <returns>The new string wtih the categories removed.</returns>
        /// <remarks>For use if an item is deleted/canceled.</remarks>
        public string RemoveRecordingCategories(string curCat)
        {
            List<string> newLst = Split(curCat);
            BuildCategories(newLst, EPGProgramType.ProgramType.Record, true);
            BuildCategories(newLst, EPGProgramType.ProgramType.RecordSeries, true);
            BuildCategories(newLst, EPGProgramType.ProgramType.ManualRecording, true);
            return Join(newLst);
        }

        /// <summary>
        /// Add a record.  This is runs for both Manual and series records.
        /// </summary>
        /// <param name="curCat">The current categories.</param>
        /// <param name="sch">The schedule.</param>
        /// <returns>The new categories.</returns>
        public string AddRecordingCategories(string curCat, Schedule sch)
        {
            return _AddRecordingCategories(curCat, sch);
        }

        /// <summary>
        /// Internal helper for <see cref="AddRecordingCategories"/>.
        /// </summary>
        /// <param name="curCat">The current categories.</param>
        /// <param name="sch">The schedule.</param>
        /// <returns>The new categories.</returns>
        private string _AddRecordingCategories(string curCat, Schedule sch)
        {
            // Old recording categories are removed first so a changed schedule does not keep stale
            // ones, and the new ones are placed in front of the remaining categories.
            var curLst = RemoveRecordingCategories(curCat);
            List<string> newLst = new List<string>();
            // A schedule that is neither by EPG nor manual adds nothing, so the call then only
            // strips the recording categories.
            if (sch.IsEpg())
            {
                BuildCategories(newLst, EPGProgramType.ProgramType.Record);
                if (sch.ByEpg.IsRepeat)
                {
                    BuildCategories(newLst, EPGProgramType.ProgramType.RecordSeries);
                }
            }
            else if (sch.IsManual())
            {
                BuildCategories(newLst, EPGProgramType.ProgramType.Record);
                if (sch.Manual.IsRepeat())
                {
                    BuildCategories(newLst, EPGProgramType.ProgramType.RecordSeries);
                }
                BuildCategories(newLst, EPGProgramType.ProgramType.ManualRecording);
            }
            // Duplicates are not removed: a category already present among the remaining ones
            // appears twice.
            newLst.AddRange(Split(curLst));
            return Join(newLst);
        }

        /// <summary>
        /// Create categories for mediaitem.
        /// </summary>
        /// <param name="rec">The recorded item.</param>
        /// <returns>The new categories.</returns>
        public string CreateCategories(MediaItem rec)
        {
            return _CreateCategories(rec);
        }

        /// <summary>
        /// Internal helper for <see cref="CreateCategories(MediaItem)"/>.
        /// </summary>
        /// <param name="rec">The mediaitem.</param>
        /// <returns>The new categories.</returns>
        private string _CreateCategories(MediaItem rec)
        {
            List<string> lstAdd = new List<string>();
            EPGProgramType.ProgramType what = EPGProgramType.ProgramType.RecordedProgram;
            // Only recorded TV carries a state; any other media item, or a completed recording, is
            // tagged RecordedProgram.
            if (rec is RecordedTv tv)
            {
                switch (tv.state)
                {
                    case DVBLink.Mobile.RECORD_STATE.ERROR:
                        what = EPGProgramType.ProgramType.RecordingError;
                        break;
                    case DVBLink.Mobile.RECORD_STATE.IN_PROGRESS:
                        what = EPGProgramType.ProgramType.RecordingInProgress;
                        break;
                    case DVBLink.Mobile.RECORD_STATE.CANCELLED:
                        what = EPGProgramType.ProgramType.RecordingCanceled;
                        break;
                }
            }

            BuildCategories(lstAdd, what);
            // The state category comes before the genre categories taken from the video info.
            CreateCategories(rec.VideoInfo, lstAdd);
            return Join(lstAdd);
        }

        /// <summary>
        /// Creates the categories for a program.
        /// </summary>
        /// <param name="prg">The program.</param>
        /// <returns>The new categories.</returns>
        public string CreateCategories(Program prg)
        {
            return _CreateCategories(prg);
        }

        /// <summary>
        /// Internal helper for <see cref="CreateCategories(Program)"/>.
        /// </summary>
        /// <param name="prg">The program.</param>
        /// <returns>The new categories.</returns>
        private string _CreateCategories(Program prg)
        {
            List<string> lstAdd = new List<string>();
            if (prg.IsManualRecording)
            {
                // A manual schedule that is not regenerated and no longer holds this recording is
                // also tagged as cancelled.
                if (prg.ProgramSchedule != null && !prg.ProgramSchedule.IsManualRegenerate
                    && !prg.ProgramSchedule.HasThisRecording())
                {
                    BuildCategories(lstAdd, EPGProgramType.ProgramType.RecordingCanceled);
                }
                BuildCategories(lstAdd, EPGProgramType.ProgramType.ManualRecording);
                if (prg.IsRepeatRecord)
                {
                    BuildCategories(lstAdd, EPGProgramType.ProgramType.RecordSeries);
                }
            }
            else if (prg.IsRecord) //Can't be both manual and series record
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Record);
                if (prg.IsRepeatRecord)
                {
                    BuildCategories(lstAdd, EPGProgramType.ProgramType.RecordSeries);
                }
            }
            // The genre categories follow the recording ones, and Series is added last.
            CreateCategories(prg, lstAdd);
            if (prg.IsSeries)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Series);
            }
            return Join(lstAdd);
        }

        /// <summary>
        /// Creates the categories.
        /// </summary>
        /// <param name="prg">The program.</param>
        /// <param name="lstAdd">The list of categories to add too.</param>
        public void CreateCategories(VideoInfo prg, List<string> lstAdd)
        {
            _CreateCategories(prg, lstAdd);
        }

        /// <summary>
        /// Internal helper for <see cref="CreateCategories(VideoInfo, List{string})"/>.
        /// </summary>
        /// <param name="prg">The program.</param>
        /// <param name="lstAdd">The list of categories to add too.</param>
        private void _CreateCategories(VideoInfo prg, List<string> lstAdd)
        {
            // The checks run in a fixed order, and that order sets the order of the category text.
            if (prg.IsAction)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Action);
            }
            if (prg.IsComedy)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Comedy);
            }
            if (prg.IsDocumentary)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Documentary);
            }
            if (prg.IsDrama)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Drama);
            }
            if (prg.IsEducational)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Educational);
            }
            if (prg.IsHorror)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Horror);
            }
            if (prg.IsKids)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Kids);
            }
            if (prg.IsMovie)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Movie);
            }
            if (prg.IsMusic)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Music);
            }
            if (prg.IsNews)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.News);
            }
            if (prg.IsReality)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Reality);
            }
            if (prg.IsRomance)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Romance);
            }
            if (prg.IsScifi)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Scifi);
            }
            if (prg.IsSerial)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Serial);
            }
            if (prg.IsSoap)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Soap);
            }
            if (prg.IsSpecial)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Special);
            }
            if (prg.IsSports)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Sports);
            }
            if (prg.IsThriller)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Thriller);
            }
            if (prg.IsAdult)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Adult);
            }
            if (prg.IsHdtv)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.HDTV);
            }
            if (prg.IsPremiere)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Premiere);
            }
            if (prg.IsRepeat)
            {
                BuildCategories(lstAdd, EPGProgramType.ProgramType.Repeat);
            }
        }

        /// <summary>
        /// Finds the specified  type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The EPG  type.  If it can't be found, returns <c>Null</c>.</returns>
        public EPGProgramType Find(EPGProgramType.ProgramType type)
        {
            return Find((et) => { return et.PrgType == type; });
        }

        /// <summary>
        /// Adds the specified type to Outlook.
        /// </summary>
        /// <param name="type">The type.</param>
        public void AddCategory(EPGProgramType type)
        {
            _AddCategory(type);
        }

        /// <summary>
        /// Internal helper for <see cref="AddCategory"/>.
        /// </summary>
        /// <param name="type">Thee type.</param>
        private void _AddCategory(EPGProgramType type)
        {
            // Each type asks Outlook at most once per list instance, since it is marked as added
            // in finally even if the call failed.
            if (type.AddedToOutlook)
            {
                return;
            }
            try
            {
                var cat = Globals.ThisAddIn.Application.Session.Categories;
                using (var catDispose = new COMDisposeBase<Categories>(cat))
                {
                    // The indexer returns null for an unknown name here, and only then is the
                    // category created with its colour.
                    using (var catItemDispose = new COMDisposeBase<Category>(cat[type.TypeName]))
                    {
                        Category catItem = catItemDispose.COM;
                        if (catItem == null)
                        {
                            cat.Add(type.TypeName, type.OlColor);
                        }
                    }
                }
            }
            catch { }
            finally
            {
                type.AddedToOutlook = true;
            }
        }

    }
}
