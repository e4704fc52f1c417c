/*
 * Records a copy step carrying Text. Its JSON holds Type, an optional Comment and Text, and Text
 * is written even when it is null.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
namespace Cef.Replay.Model {
  [DebuggerDisplay("Text = {Text}")]
  public class CopyTextCommand : RecordCommand {
    #region Properties
    public String Text { get; set; }
    #endregion Properties

    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      writer.WritePropertyName("Text");
      serializer.Serialize(writer, Text);
    }
  }
}
