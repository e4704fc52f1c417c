/*
 * Records the outer window size, a window state code and the inner browser size. All five integers
 * are always written, in a fixed order, so fields that were never set appear as 0. The debugger
 * view shows only the window width and height.
 */
using Newtonsoft.Json;
using System.Diagnostics;
namespace Cef.Replay.Model {
  [DebuggerDisplay("Width = {WindowWidth}, Height = {WindowHeight}")]
  public class WindowSizeCommand : RecordCommand {
    #region Properties
    public int WindowWidth { get; set; }
    public int WindowHeight { get; set; }
    public int WindowState { get; set; }
    public int BrowserWidth { get; set; }
    public int BrowserHeight { get; set; }
    #endregion Properties

    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      writer.WritePropertyName("WindowWidth");
      serializer.Serialize(writer, WindowWidth);
      writer.WritePropertyName("WindowHeight");
      serializer.Serialize(writer, WindowHeight);
      writer.WritePropertyName("WindowState");
      serializer.Serialize(writer, WindowState);
      writer.WritePropertyName("BrowserWidth");
      serializer.Serialize(writer, BrowserWidth);
      writer.WritePropertyName("BrowserHeight");
      serializer.Serialize(writer, BrowserHeight);
    }
  }
}
