/*
 * A screenshot step naming the output File and whether the capture is Full or Partial. File is
 * written as its bare file name, and only when it is not blank. Mode is always written as its enum
 * name.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace Cef.Replay.Model {

  /// <summary>
  /// The values start at 1, so an unset Mode is 0, and ToString writes it as "0" rather than a
  /// member name.
  /// </summary>
  public enum ScreenshotCommandMode {
    Full = 1,
    Partial = 2
  }

  [DebuggerDisplay("File = {File}, Mode = {Mode}")]
  public class ScreenshotCommand : RecordCommand {
    #region Properties
    public String File { get; set; }
    public ScreenshotCommandMode Mode { get; set; }
    #endregion Properties

    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      if (!String.IsNullOrWhiteSpace(File)) {
        writer.WritePropertyName("File");
        serializer.Serialize(writer, Path.GetFileName(File));
      }

      writer.WritePropertyName("Mode");
      serializer.Serialize(writer, Mode.ToString());
    }
  }
}
