/*
 * A named value stored in a recording. The generic subclass only casts the shared Object Value to
 * T. Both classes write Name and Value, and both get the Type "Parameter" because RecordCommand
 * strips the generic suffix.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
namespace Cef.Replay.Model {
  [DebuggerDisplay("Name = {Name}, Value = {Value}")]
  public class ParameterCommand<T> : ParameterCommand {
    #region Properties
    /// <summary>
    /// The cast throws when base.Value holds an object that is not a T.
    /// </summary>
    public new T Value { get { return (T)base.Value; } set { base.Value = value; } }
    #endregion Properties
  }

  [DebuggerDisplay("Name = {Name}, Value = {Value}")]
  public class ParameterCommand : RecordCommand {
    #region Properties
    public String Name { get; set; }
    public Object Value { get; set; }
    #endregion Properties

    /// <summary>
    /// Value is written according to its runtime type. When read back, Create builds the
    /// non-generic class, so Value holds whatever Json.NET produces for an Object property.
    /// </summary>
    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      writer.WritePropertyName("Name");
      serializer.Serialize(writer, Name);

      writer.WritePropertyName("Value");
      serializer.Serialize(writer, Value);
    }
  }
}
