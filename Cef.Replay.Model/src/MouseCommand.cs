/*
 * A recorded mouse action: its kind, the button, the position and the wheel delta. Mode is always
 * written as its enum name, and each nullable field is added only when it has a value, so a Move
 * at (10, 20) yields only Type, Mode, X and Y. SelectboxCommand reuses this output and appends to
 * it.
 */
using Newtonsoft.Json;
using System.Diagnostics;
namespace Cef.Replay.Model {
  /// <summary>
  /// None is 0, so a MouseCommand whose Mode is never set is written with Mode "None".
  /// </summary>
  public enum MouseCommandKind {
    None = 0,
    Move,
    Down,
    Up,
    Click,
    DoubleClick,
    Wheel,
  }

  [DebuggerDisplay("Mode = {Mode}")]
  public class MouseCommand : RecordCommand {
    #region Properties
    public MouseCommandKind Mode { get; set; }
    public int? Button { get; set; }
    public int? X { get; set;}
    public int? Y { get; set;}
    public int? Delta { get; set;}
    #endregion Properties

    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      writer.WritePropertyName("Mode");
      serializer.Serialize(writer, Mode.ToString());

      // The HasValue checks keep absent fields out of the JSON instead of writing null. A Button
      // of 0 still has a value and is written.
      if (Button.HasValue) {
        writer.WritePropertyName("Button");
        serializer.Serialize(writer, Button.Value);
      }

      if (X.HasValue) {
        writer.WritePropertyName("X");
        serializer.Serialize(writer, X.Value);
      }

      if (Y.HasValue) {
        writer.WritePropertyName("Y");
        serializer.Serialize(writer, Y.Value);
      }

      if (Delta.HasValue) {
        writer.WritePropertyName("Delta");
        serializer.Serialize(writer, Delta.Value);
      }
    }
  }
}
