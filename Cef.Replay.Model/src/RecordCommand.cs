/*
 * Base class for the recorded commands. The constructor derives Type from the concrete class name,
 * and the JsonConverter attribute sends each subclass through RecordCommandJsonConverter, which
 * calls SerializeJson. Overrides call the base method first, so Type and Comment come first in
 * each object.
 */
using Newtonsoft.Json;
using System;

namespace Cef.Replay.Model {
  [JsonConverter(typeof(RecordCommandJsonConverter))]
  public abstract class RecordCommand : IRecordCommand {

    protected RecordCommand() {
      // For example, MouseCommand gives "Mouse", and ParameterCommand<int>, named
      // "ParameterCommand`1", gives "Parameter". These strings must match the cases in
      // RecordCommandJsonConverter.Create.
      Type = GetType().Name.Replace("Command", String.Empty).Replace("`1", String.Empty);
    }

    #region Properties
    [JsonProperty]
    public String Type { get; private set; }
    [JsonProperty]
    public String Comment { get; set; }
    #endregion Properties

    protected virtual void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      writer.WritePropertyName("Type");
      serializer.Serialize(writer, Type);

      // Comment is written only when it is non-empty.
      if (!String.IsNullOrEmpty(Comment)) {
        writer.WritePropertyName("Comment");
        serializer.Serialize(writer, Comment);
      }
    }

    #region IRecordCommand
    void IRecordCommand.SerializeJson(JsonWriter writer, JsonSerializer serializer) { this.SerializeJson(writer, serializer); }
    #endregion IRecordCommand
  }
}
