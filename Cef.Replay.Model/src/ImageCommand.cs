/*
 * An image-driven step, such as find, click, type or scroll, tied to a template image, a match
 * threshold, optional region values and an optional text Value. The JSON keeps only the image's
 * file name, which matches the copy that ToCompressedFile places in the archive.
 */
using Cef.Replay.Model.Extensions;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Cef.Replay.Model {

  [DebuggerDisplay("Mode = {Mode}, Image = {Image}")]
  public class ImageCommand : RecordCommand {
    #region Constructors
    /// <summary>
    /// ConfidenceLevel gets its starting value of 0.8 here, because the DefaultValue attribute does
    /// not set it.
    /// </summary>
    public ImageCommand() {
      ConfidenceLevel = 0.8f;
    }
    #endregion Constructors

    #region Properties
    public ImageCommandKind Mode { get; set; }
    public String Image { get; set; }
    [DefaultValue(0.8f)]
    public float ConfidenceLevel{ get;  set; }
    public int? X { get; set; }
    public int? Y { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    public String Value { get; set; }
    #endregion Properties

    protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer) {
      base.SerializeJson(writer, serializer);

      writer.WritePropertyName("Mode");
      serializer.Serialize(writer, Mode.ToString());

      // ConfidenceLevel is written only together with an image. The path is cut down to its file
      // name, so C:\shots\btn.png is written as btn.png.
      if (!String.IsNullOrWhiteSpace(Image)) {
        writer.WritePropertyName("Image");
        serializer.Serialize(writer, Path.GetFileName(Image));
        writer.WritePropertyName("ConfidenceLevel");
        serializer.Serialize(writer, ConfidenceLevel);
      }

      // Value is written whenever it is non-empty, so text made only of whitespace is kept, unlike
      // Image, which must be non-blank.
      if (!String.IsNullOrEmpty(Value)) {
        writer.WritePropertyName("Value");
        serializer.Serialize(writer, Value);
      }
    }
  }

}
