/*
 * Json.NET converter for the mixed list of commands. When reading, it loads each object, picks the
 * concrete class from its Type string and then lets the serializer fill in its properties. When
 * writing, it opens an object and hands the writer to the command's own SerializeJson. The strings
 * in Create are the names that the RecordCommand constructor derives, so a new command class needs
 * a case here before it can be read back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Cef.Replay.Model {
  public sealed class RecordCommandJsonConverter : JsonConverter {
    #region Internal Methods
    /// <summary>
    /// objectType is not used; only the Type token decides the class. The comparison is exact and
    /// case-sensitive. A missing or unknown Type gives null, which ReadJson turns into an
    /// exception. A ParameterCommand&lt;T&gt; comes back as a plain ParameterCommand.
    /// </summary>
    public RecordCommand Create(Type objectType, JObject jObject) {
      JToken type = jObject["Type"];

      if (type != null) {
        switch (type.ToString()) {
          case "Parameter":
            return new ParameterCommand();
          case "CopyText":
            return new CopyTextCommand();
          case "PasteText":
            return new PasteTextCommand();
          case "Download":
            return new DownloadCommand();
          case "SelectFileToUpload":
            return new SelectFileToUploadCommand();
          case "Mouse":
            return new MouseCommand();
          case "Image":
            return new ImageCommand();
          case "Navigate":
            return new NavigateCommand();
          case "Screenshot":
            return new ScreenshotCommand();
          case "WindowSize":
            return new WindowSizeCommand();
          case "Selectbox":
            return new SelectboxCommand();
          case "TypeChar":
            return new TypeCharCommand();
          case "TypeText":
            return new TypeTextCommand();
          case "Wait":
            return new WaitCommand();
        }
      }

      return null;
    }
    #endregion Internal Methods

    #region JsonConverter
    /// <summary>
    /// Matches RecordCommand and each of its subclasses, so the converter handles every element of
    /// Record.Commands.
    /// </summary>
    public override bool CanConvert(Type objectType) {
      return typeof(RecordCommand).IsAssignableFrom(objectType);
    }

    public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer) {
      // Loading the whole object into a JObject first lets Type be read before the target object
      // exists, whatever order the properties are in.
      JObject jObject = JObject.Load(reader);

      RecordCommand command = Create(objectType, jObject);
      // The line and position come from the reader after the whole object has been loaded.
      if (command == null)
        throw new InvalidOperationException(String.Format("Unknown Command type '{0}' at line {1}, position {2}",
          jObject["Type"], (reader as IJsonLineInfo)?.LineNumber, (reader as IJsonLineInfo)?.LinePosition));

      // The original reader has already moved past this object, so Populate reads from a fresh
      // reader over the buffered JObject and fills the instance created above.
      serializer.Populate(jObject.CreateReader(), command);
      return command;
    }

    /// <summary>
    /// Expects an IRecordCommand. This method writes the start and end markers of the object, and
    /// every property between them comes from the command's SerializeJson.
    /// </summary>
    public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
      IRecordCommand command = value as IRecordCommand;
      writer.WriteStartObject();
      command.SerializeJson(writer, serializer);
      writer.WriteEndObject();
    }
    #endregion JsonConverter
  }
}
