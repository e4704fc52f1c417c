/*
 * What an ImageCommand does with its image. The Description texts are readable labels, while
 * ImageCommand writes the member name, not the label, to JSON.
 */
using System.ComponentModel;

namespace Cef.Replay.Model {

  public enum ImageCommandKind {
    None,
    [Description("Find image")]
    Find,
    [Description("Click image")]
    Click,
    [Description("Click and Type text")]
    TypeAndImage,
    [Description("Scroll page")]
    Scroll,
    [Description("Type text")]
    Type
  }
}
