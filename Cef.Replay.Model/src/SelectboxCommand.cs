/*
 * A MouseCommand with a chosen Value. Its JSON holds the mouse fields that are set, followed by
 * Value, and its Type is "Selectbox", taken from its own class name.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
namespace Cef.Replay.Model {
  [DebuggerDisplay("Value = {Value}")]
  public class SelectboxCommand : MouseCommand {
    #region Properties
    public String Value { get; set; }
    #endregion Properties

    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      writer.WritePropertyName("Value");
      serializer.Serialize(writer, Value);
    }
  }
}
