/*
 * Describes a download step with a source Url, a target File and whether the downloaded file is
 * kept. Its JSON holds Type, an optional Comment, Url and StoreFile, with StoreFile written as its
 * enum name.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Cef.Replay.Model {

  /// <summary>
  /// No is given the value 0, which is the enum's default. A new DownloadCommand therefore starts
  /// with StoreFile = No, because the DefaultValue attribute only annotates the property and does
  /// not set it.
  /// </summary>
  public enum DownloadCommandStoreFileMode {
    Yes = 1,
    No = 0
  }

  [DebuggerDisplay("File = {File}, StoreFile = {StoreFile}")]
  public class DownloadCommand : RecordCommand {
    #region Properties
    public String Url { get; set; }
    public String File { get; set; }
    [DefaultValue(DownloadCommandStoreFileMode.Yes)]
    public DownloadCommandStoreFileMode StoreFile { get; set; }
    #endregion Properties

    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      writer.WritePropertyName("Url");
      serializer.Serialize(writer, Url);

      writer.WritePropertyName("StoreFile");
      // StoreFile is written as the member name, "Yes" or "No", not as its number. Json.NET
      // accepts that name when it reads the value back into the enum.
      serializer.Serialize(writer, StoreFile.ToString());
    }
  }
}
