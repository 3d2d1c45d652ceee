/*
 * Static helpers for files and resources. The dialog methods return the chosen path or an empty
 * string on cancel, and the path methods strip invalid file-name characters and place names in the
 * temp or documents folder. Embedded resources are found by name suffix and handed out as a
 * stream, a temp file, an Icon or a COM picture, with failures logged and null returned. Other
 * helpers list assemblies for given types, write a text playlist to a temp file and copy streams.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DVBLink;
using DVBLink.Mobile;
using DVBLink_for_Outlook;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using stdole;
using Exception = System.Exception;

namespace AddinImpl.Utils
{
    public class FileTools
    {
        public static String OpenFileNameFromUser(String fileName = "", String filter = @"All Files (*.*)|*.*", Int32 filterIndex = 1)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = filter;
                ofd.FilterIndex = filterIndex;
                ofd.FileName = fileName;
                // Only an existing file can be picked.
                ofd.CheckFileExists = true;
                ofd.Multiselect = false;
                if (System.Windows.Forms.DialogResult.OK == ofd.ShowDialog())
                {
                    return ofd.FileName;
                }
            }

            return String.Empty;
        }

        public static String SaveFileNameFromUser(String fileName = "", String filter = @"All Files (*.*)|*.*", Int32 filterIndex = 1)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = filter;
                sfd.FilterIndex = filterIndex;
                sfd.FileName = fileName;
                // Allows names that do not exist yet, as the caller is about to create the file.
                sfd.CheckFileExists = false;
                if (System.Windows.Forms.DialogResult.OK == sfd.ShowDialog())
                {
                    return sfd.FileName;
                }
            }

            return String.Empty;
        }

        public static String CleanFileName(String fileName)
        {
            // Removes each invalid file-name character in turn; for example on Windows "rec:
            // news?" becomes "rec news".
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), String.Empty));
        }

        public static String TempFile(String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                // GetTempFileName creates a zero-byte file with a unique name and returns its
                // path.
                return Path.GetTempFileName();
            }
            // GetTempPath ends with a separator, so plain concatenation yields a valid path; the
            // same name always maps to the same file.
            return Path.GetTempPath() + CleanFileName(fileName);
        }

        public static String GetMyDocumentsDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public static String GetMyDocumentsFile(String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                // An empty name falls back to a temp file, not a documents-folder path.
                return Path.GetTempFileName();
            }
            return GetMyDocumentsDir() + "\\" + CleanFileName(fileName);
        }

        public static Version GetRunningVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public static List<Assembly> GetOurAssemblyInfo()
        {
            List<Assembly> result = new List<Assembly>();

            AddAssemblyFor(result, typeof(FileTools));
            AddAssemblyFor(result, typeof(DataProvider));
            AddAssemblyFor(result, typeof(Microsoft.Office.Interop.Outlook.AppointmentItem));
            AddAssemblyFor(result, typeof(CommandBarControl));

            return result;
        }

        public static void AddAssemblyFor(List<Assembly> lst, Type type)
        {
            try
            {
                Assembly assm = Assembly.GetAssembly(type);
                // Types from one assembly add a single entry; a lookup that throws is ignored.
                if (assm != null && !lst.Contains(assm))
                {
                    lst.Add(assm);
                }
            }
            catch
            {
                 
            }
        }

        public static string CreateM3u(string stream, string name)
        {
            // Name and stream extension form a fixed temp path; File.Delete ignores a missing
            // file, so the append then writes a fresh file holding only the given text.
            string file = TempFile(CleanFileName(name+ AddinImpl.Processor.ProcessListingData.ourStreamExt));
            File.Delete(file);
            File.AppendAllText(file, stream);
            return file;
        }

        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[8192];
            int bytesRead;

            // Copies in 8 KB chunks until Read returns 0; the output is neither flushed nor
            // rewound here.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        public static Stream GetImageStreamFromFile(String imageName)
        {
            return GetResourceStream(imageName);
        }

        public static Stream GetResourceStream(String resourceName)
        {
            Assembly a = Assembly.GetExecutingAssembly();
            String[] arr = a.GetManifestResourceNames();
            for (int n = 0; n < arr.Length; n++)
            {
                // Returns the first manifest name ending in a dot plus the name, so "logo.png"
                // matches "Some.Namespace.logo.png"; null when none matches.
                if (arr[n].EndsWith("." + resourceName))
                    return a.GetManifestResourceStream(arr[n]);
            }
            return null;
        }

        public static String GetImageFileName(String imageName)
        {
            try
            {
                // A missing resource gives a null stream, which makes CopyStream throw; the catch
                // logs it and null is returned.
                using (var stream = GetImageStreamFromFile(imageName))
                {
                    string file = TempFile(imageName);
                    // Create truncates, so no trailing bytes of a longer old temp file remain.
                    using (FileStream fstrm = File.Create(file))
                    {
                        CopyStream(stream, fstrm);
                        // Closed before returning so the file is complete when the caller opens
                        // it.
                        fstrm.Close();
                        return file;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "GetImageFileName");
            }
            return null;
        }

        public static System.Drawing.Icon GetIcon(String imageName)
        {
            try
            {
                using (var stream = GetImageStreamFromFile(imageName))
                {
                    // Null comes back when the resource is missing or cannot be read as an icon.
                    if (stream != null)
                    {
                        return new Icon(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, imageName);
            }
            return null;
        }


        public static IPictureDisp GetImage(String imageName)
        {
            try
            {
                using (var stream = GetImageStreamFromFile(imageName))
                {
                    // Null comes back for a missing resource or any failure in loading or
                    // converting, which is logged.
                    if (stream != null)
                    {
                        using (Bitmap bitmap = new Bitmap(stream))
                        {
                            return PictureConvertor.ImageToPictureDisp(bitmap);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, imageName);
            }
            return null;
        }
    }
}
