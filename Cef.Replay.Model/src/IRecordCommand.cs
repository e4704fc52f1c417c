/*
 * Contract that each recorded command meets: a Type name, an optional Comment and a method that
 * writes its own JSON properties.
 */
using Newtonsoft.Json;

namespace Cef.Replay.Model {

  public interface IRecordCommand {
    string Type{get;}
    string Comment { get; set; }

  void SerializeJson(JsonWriter writer, JsonSerializer serializer);

  }
}
