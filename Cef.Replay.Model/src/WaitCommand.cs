/*
 * A pause step whose integer Delay is always written to JSON, even when it is 0.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model {
  [DebuggerDisplay("Delay = {Delay}")]
  public class WaitCommand : RecordCommand {
    #region Properties
    public int Delay { get; set; }
    #endregion Properties

    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      writer.WritePropertyName("Delay");
      serializer.Serialize(writer, Delay);
    }
  }
}
