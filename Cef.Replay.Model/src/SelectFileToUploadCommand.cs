/*
 * A step that picks a file for an upload. Unlike ScreenshotCommand and ImageCommand, it writes
 * File as the full path given, and writes it even when it is null.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
namespace Cef.Replay.Model {
  [DebuggerDisplay("File = {File}")]
  public class SelectFileToUploadCommand : RecordCommand {
    #region Properties
    public String File { get; set; }
    #endregion Properties
    
    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);
      
      writer.WritePropertyName("File");
      serializer.Serialize(writer, File);
    }
  }
}
