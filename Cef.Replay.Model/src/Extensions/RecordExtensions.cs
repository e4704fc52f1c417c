/*
 * Saves a Record as plain JSON or as a zipped package, and loads JSON back into an existing
 * Record. ToCompressedFile first writes the JSON through ToJsonFile. It then moves the JSON into a
 * hidden work folder next to it, together with copies of the image files that ImageCommands refer
 * to, zips the folder into a .xkts archive and deletes the folder. Both directions use a date-only
 * format, so CreationDate keeps only its day.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Cef.Replay.Model.Extensions {

  public static class RecordExtensions {

    /// <summary>
    /// Returns the archive path, or null for a null record. The .json part of the file name is
    /// swapped for .xkts, so C:\r\demo.json ends up as C:\r\demo.xkts.
    /// </summary>
    public static String ToCompressedFile(this Record record, String filePath = null) {
      if (record == null)  return null;
      
      #region .xkts to .json extension
      // A requested .xkts path becomes its .json sibling so that ToJsonFile writes the JSON there
      // first. The archive name is derived again further down.
      if( Path.GetExtension(filePath) == ".xkts") {
          filePath = filePath.Replace(".xkts", ".json");
      }
      #endregion

      // ToJsonFile may change the path by adding .json or by placing it in the temp folder, so the
      // path it returns is used from here on.
      filePath = record.ToJsonFile(filePath, true);

      FileInfo fi = new FileInfo(filePath);
      fi.Attributes |= System.IO.FileAttributes.Hidden;

      string fileName = System.IO.Path.GetFileName(filePath);
      string tempDir = Path.GetTempPath();
      // ToJsonFile returns a rooted path, so the work folder and the archive go into the JSON
      // file's own directory.
      if (Path.IsPathRooted(filePath)) tempDir = Path.GetDirectoryName(filePath);
      string name = "tmp_" + fileName.Replace(".json", String.Empty);
      string folder = Path.Combine(tempDir, name);
      // Leftovers from an earlier run with the same name are removed, so the archive holds only
      // this run's files.
      if (Directory.Exists(folder)) Directory.Delete(folder, true);
      DirectoryInfo di = Directory.CreateDirectory(folder);
      di.Attributes |= System.IO.FileAttributes.Hidden;
      // The JSON is moved rather than copied, so once the folder is deleted no loose JSON file is
      // left behind.
      File.Move(filePath, Path.Combine(folder, fileName));

      // Images with a blank path or no file on disk are skipped. Each copy keeps only its file
      // name, which matches the bare name ImageCommand writes into the JSON. Images with the same
      // name overwrite each other.
      foreach (ImageCommand imageCommand in record.Commands.OfType<ImageCommand>().Where(ic => !String.IsNullOrWhiteSpace(ic.Image)))
      {
          if (File.Exists(imageCommand.Image))
          {
              File.Copy(imageCommand.Image, Path.Combine(folder, Path.GetFileName(imageCommand.Image)), true);
          }
      }

      String recordFile = Path.Combine(tempDir, fileName.Replace(".json", String.Empty) + ".xkts");
      // ZipFile.CreateFromDirectory throws if the target file already exists, so any older archive
      // is deleted first.
      if (File.Exists(recordFile)) File.Delete(recordFile);
      ZipFile.CreateFromDirectory(folder, recordFile);
      Directory.Delete(folder, true);
      return recordFile;
    }

    /// <summary>
    /// Writes the record as JSON and returns the path it used. A blank path falls back to
    /// record.Filepath, a path without an extension gets .json, and a relative path is placed in
    /// the temp folder, so "demo" becomes demo.json in the temp folder. Any existing file at that
    /// path is replaced.
    /// </summary>
    public static String ToJsonFile(this Record record, String filePath = null, Boolean indent = false) {
      if (record == null) return null;

      if (String.IsNullOrWhiteSpace(filePath)) filePath = record.Filepath;
      if (!Path.HasExtension(filePath)) filePath += ".json";
      if (!Path.IsPathRooted(filePath)) {
        filePath = Path.Combine(Path.GetTempPath(), filePath);
      }

      if (File.Exists(filePath)) File.Delete(filePath);

      // Each command is written through RecordCommandJsonConverter, which the attribute on
      // RecordCommand selects. Null-valued properties of the Record itself are left out.
      File.WriteAllText(filePath, JsonConvert.SerializeObject(record, new JsonSerializerSettings {
        DateFormatString = "yyyy-MM-dd",
        NullValueHandling = NullValueHandling.Ignore,
        Formatting = indent ? Formatting.Indented : Formatting.None
      }));

      return filePath;
    }

    /// <summary>
    /// Fills an existing record instead of returning a new one. Filepath and CreationDate are
    /// overwritten, but the commands are appended, so loading twice into one record doubles its
    /// list. A null record or a blank path makes the method do nothing.
    /// </summary>
    public static void FromJsonFile(this Record record, String filePath) {
      if (record == null || String.IsNullOrWhiteSpace(filePath)) return;

      // Each command object is built by RecordCommandJsonConverter, which throws on an unknown
      // Type.
      var newRecord = JsonConvert.DeserializeObject<Record>(File.ReadAllText(filePath), new JsonSerializerSettings() {
        DateFormatString = "yyyy-MM-dd",
        NullValueHandling = NullValueHandling.Ignore
      });

      record.Filepath = filePath;
      record.CreationDate = newRecord.CreationDate;
      record.Commands.AddRange(newRecord.Commands);
    }
  }
}
