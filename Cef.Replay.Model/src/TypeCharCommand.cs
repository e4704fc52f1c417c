/*
 * A single key press: a key code plus modifier flags. KeyCode is always written, and each modifier
 * only when it is true, so a plain key yields just Type and KeyCode.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
namespace Cef.Replay.Model {
  [DebuggerDisplay("KeyCode = {KeyCode}")]
  public class TypeCharCommand : RecordCommand {
    #region Properties
    public int KeyCode { get; set; }
    public Boolean ControlKeyPressed { get; set; }
    public Boolean ShiftKeyPressed { get; set; }
    public Boolean AltKeyPressed { get; set; }
    #endregion Properties

    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      writer.WritePropertyName("KeyCode");
      serializer.Serialize(writer, KeyCode);

      // Only true flags are written. A flag missing from the JSON stays false when read, which is
      // the default for a Boolean.
      if (ControlKeyPressed) {
        writer.WritePropertyName("ControlKeyPressed");
        serializer.Serialize(writer, ControlKeyPressed);
      }

      if (ShiftKeyPressed) {
        writer.WritePropertyName("ShiftKeyPressed");
        serializer.Serialize(writer, ShiftKeyPressed);
      }

      if (AltKeyPressed) {
        writer.WritePropertyName("AltKeyPressed");
        serializer.Serialize(writer, AltKeyPressed);
      }
    }
  }
}
