/*
 * Contract for a recording: its file path, its creation date and the commands it holds.
 */
using System;
using System.Collections.Generic;

namespace Cef.Replay.Model {

  public interface IRecord {

    String Filepath { get; set; }
    DateTime CreationDate { get; set; }
    IEnumerable<IRecordCommand> Commands { get; set; }
  }
}
