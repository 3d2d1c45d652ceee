/*
 * Saves and loads objects as XML with XmlSerializer, writing by the object's runtime type and
 * reading by the type given at construction. BackupRestoreTempFile puts that file in the temp
 * folder. BackupRestoreConfiguration uses a SerializableDictionary to copy every read-write
 * user-scoped property of Settings.Default to a file and back, either a fixed profile file in the
 * documents folder or a file the user picks in a dialog. Its methods log exceptions instead of
 * throwing, and a restore saves the settings afterwards.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using DVBLink_for_Outlook;
using DVBLink_for_Outlook.Properties;
using Microsoft.Office.Core;

namespace AddinImpl.Utils
{
    public class BackupRestore
    {
        protected Type myType;

        public BackupRestore(Type t)
        {
            myType = t;
        }

        public virtual void FileSerialize(String file, Object o)
        {
            // false means overwrite: an existing file is truncated, not appended to.
            using (StreamWriter wrtr = new StreamWriter(file, false))
            {
                XmlSerializer ser = new XmlSerializer(o.GetType());
                ser.Serialize(wrtr, o);
            }
        }

        public virtual Object FileDeserialize(String file)
        {
            using (StreamReader rdr = new StreamReader(file))
            {
                // Reads by myType, not by the file's content, so the file must hold that type.
                XmlSerializer ser = new XmlSerializer(myType);
                return ser.Deserialize(rdr);
            }
        }
    }

    public class BackupRestoreTempFile : BackupRestore
    {
        protected String myPrefName;
        public String ResultFullFileName { get; set; }

        public BackupRestoreTempFile(String prefName, Type t) : base (t)
        {
            myPrefName = prefName;
        }

        public BackupRestoreTempFile(Type t) : base (t)
        {
            myPrefName = null;
        }

        public void Backup(Object o)
        {
            // A new path per call: with no name, GetTempFileName creates a fresh unique file; with
            // a name, the same fixed temp path is reused and overwritten.
            ResultFullFileName = FileTools.TempFile(myPrefName);
            FileSerialize(ResultFullFileName, o);
        }

        public Object Restore()
        {
            // Without a prior Backup the path is derived again; this finds earlier data only when
            // a name was given, since an unnamed path is a new empty temp file.
            if (String.IsNullOrEmpty(ResultFullFileName))
            {
                ResultFullFileName = FileTools.TempFile(myPrefName);
            }
            return FileDeserialize(ResultFullFileName);
        }
    }

    public class BackupRestoreConfiguration : BackupRestore
    {
        /// <summary>
        /// Fixes the read type to the settings dictionary that Backup writes.
        /// </summary>
        public BackupRestoreConfiguration() : base(typeof(Utils.SerializableDictionary<String, Object>))
        {
        }

        public static String GetCurrentProfileFile()
        {
            return FileTools.GetMyDocumentsFile(ThisAddIn.ourSettingKey + ".xml");
        }

        public void ProfileBackup()
        {
            try
            {
                String file = GetCurrentProfileFile();
                Backup(file);
            }
            catch (Exception e)
            {
                Logger.Log(e, "");
            }
        }

        public void ProfileRestore()
        {
            try
            {
                String file = GetCurrentProfileFile();
                // A missing profile file is normal on first use and leaves the settings untouched.
                if (File.Exists(file))
                {
                    Restore(file);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "");
            }
        }

        public void Backup()
        {
            String file = FileTools.SaveFileNameFromUser("", "xml Files (*.xml)|*.xml", 1);

            // An empty name means the user cancelled the dialog.
            if (String.IsNullOrEmpty(file))
            {
                return;
            }

            Backup(file);
        }

        private void Backup(String file)
        {
            try
            {
                SerializableDictionary<String, Object> toSerialize = new SerializableDictionary<String, Object>();
                foreach (PropertyInfo pi in Settings.Default.GetType().GetProperties())
                {
                    try
                    {
                        // Only properties that can be both read and written and carry
                        // UserScopedSettingAttribute are copied; the inner catch skips a property
                        // that fails so the rest are still saved.
                        if (pi.CanRead && pi.CanWrite && pi.GetCustomAttributes(typeof (UserScopedSettingAttribute), false).Any())
                        {
                            //http://stackoverflow.com/questions/665096/how-to-know-whether-a-property-is-user-scoped-or-application-scoped
                            String key = pi.Name;
                            Object value = pi.GetValue(Settings.Default, null);
                            toSerialize.Add(key, value);
                        }
                    }
                    catch
                    {
                    }                    
                }
                FileSerialize(file, toSerialize);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, String.Format("Backup({0})", file));
            }
        }

        public Boolean Restore()
        {
            String file = FileTools.OpenFileNameFromUser("", "xml Files (*.xml)|*.xml", 1);

            if (String.IsNullOrEmpty(file))
            {
                return false;
            }
            return Restore(file);
        }

        private Boolean Restore(String file)
        {
            try
            {
                // If the file holds another type, the as cast yields null, every property check
                // throws into the inner catch, and Restore returns false after saving unchanged
                // settings.
                SerializableDictionary<String, Object> toDeserialize = this.FileDeserialize(file) as SerializableDictionary<String, Object>;
                Boolean set = false;
                foreach (PropertyInfo pi in Settings.Default.GetType().GetProperties())
                {
                    try
                    {
                        if (pi.CanRead && pi.CanWrite && pi.GetCustomAttributes(typeof (UserScopedSettingAttribute), false).Any() && toDeserialize.ContainsKey(pi.Name))
                        {
                            //http://stackoverflow.com/questions/665096/how-to-know-whether-a-property-is-user-scoped-or-application-scoped
                            Object value = toDeserialize[pi.Name];
                            // A value whose type does not fit the property throws here, and that
                            // property is skipped.
                            pi.SetValue(Settings.Default, value, null);
                            set = true;
                        }
                    }
                    catch
                    {
                    }
                }
                Settings.Default.Save();
                // True when at least one property was restored.
                return set;
            }
            catch(Exception ex)
            {
                Logger.Log(ex, "");
            }
            return false;
        }

    }
}
