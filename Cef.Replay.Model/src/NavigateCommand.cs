/*
 * A navigation step holding a Url. Its JSON adds Url to Type and the optional Comment, and Url is
 * written even when it is null.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
namespace Cef.Replay.Model {
	[DebuggerDisplay("Url = {Url}")]
	public class NavigateCommand : RecordCommand {
    #region Properties
    public String Url { get; set; }
    #endregion Properties
    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);
      
      writer.WritePropertyName("Url");
      serializer.Serialize(writer, Url);
    }
	}
}
