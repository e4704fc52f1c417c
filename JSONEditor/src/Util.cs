/*
 * Static helpers for the editor: they re-indent JSON text, turn streams and images into byte
 * arrays, and make random identifiers. Others check whether a folder accepts new files and list
 * the programs the current user has chosen to open a file extension with. The only shared state is
 * one Random instance used by RandomString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace JSONEditor
{
    class Util
    {
        static System.Random random = new System.Random();

        public static String JsonPrettify(string json)
        {
            using (var stringReader = new System.IO.StringReader(json))
            using (var stringWriter = new System.IO.StringWriter())
            {
                var jsonReader = new JsonTextReader(stringReader);
                var jsonWriter = new JsonTextWriter(stringWriter) {Formatting = Newtonsoft.Json.Formatting.Indented};
                try
                {
                    // WriteToken copies the whole token tree from the reader into the indented
                    // writer. If the input is not valid JSON, the exception is swallowed and
                    // whatever was written before the error is returned.
                    jsonWriter.WriteToken(jsonReader);
                }
                catch (Exception)
                {
                }
                return stringWriter.ToString();
            }
        }  
        
        public static byte[] ReadFully(System.IO.Stream input)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // Copies from the stream's current position to its end; a stream already at its
                // end yields an empty array.
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static byte[] imageToByteArray(System.Drawing.Image image)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                image.Save(ms, image.RawFormat);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns the bitmap as an image read back from PNG data, so its RawFormat is Png and
        /// imageToByteArray can save it. The stream stays open, as the image needs it.
        /// </summary>
        public static System.Drawing.Image bitmapToPngImage(System.Drawing.Bitmap bitmap)
        {
            var ms = new System.IO.MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            return System.Drawing.Image.FromStream(ms);
        }

        public static string RandomString(int length)
        {
           // Each character is drawn independently from the 36 letters and digits using the shared
           // Random. A length of 0 gives an empty string, and a negative length makes
           // Enumerable.Repeat throw.
           return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length)
                                            .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        public static bool IsDirectoryWritable(string dirPath)
        {
            try
            {
                // The probe file gets a random name and a one-byte buffer and is deleted when
                // disposed, so a successful check leaves nothing behind. Any exception, such as
                // denied access or a missing folder, counts as not writable.
                using (System.IO.File.Create(System.IO.Path.Combine(dirPath, System.IO.Path.GetRandomFileName()), 1, System.IO.FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static IEnumerable<string> RecommendedPrograms(string ext)
        {
            var result = new List<string>();
            // ext is expected without its leading dot, which is added here.
            var baseRegistryFolder = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\." + ext;
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(baseRegistryFolder + @"\OpenWithList"))
            {
                if (key != null)
                {
                    // Each character of MRUList names a value that holds one program, and entries
                    // are added in the list's order; for example, MRUList "ba" adds value b and
                    // then value a.
                    string mruList = (string)key.GetValue("MRUList");
                    if (mruList != null)
                    {
                        for (var i = 0; i < mruList.Length; i++)
                        {
                            result.Add(key.GetValue(mruList[i].ToString()).ToString());
                        }
                    }
                }
            }
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(baseRegistryFolder + @"\OpenWithProgids"))
            {
                if (key != null)
                {
                    // Here the value names themselves are the entries, so a program found in both
                    // lists appears twice.
                    foreach (var item in key.GetValueNames())
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }
    }
}
