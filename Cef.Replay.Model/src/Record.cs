/*
 * The recording itself: a creation date and a list of commands, which Json.NET writes. Name and
 * Filepath are kept out of the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cef.Replay.Model {
  public sealed class Record : IRecord {

    public Record() {
      // Starting with an empty list lets FromJsonFile append to it without a null check.
      Commands = new List<RecordCommand>(0);
    }

    #region Properties
    [JsonIgnore]
    public String Name { get; set; }
    [JsonIgnore]
    public String Filepath { get; set; }
    [JsonProperty]
    public DateTime CreationDate { get; set; }
    [JsonProperty]
    public List<RecordCommand> Commands { get; set; }
    /// <summary>
    /// The interface view casts each element. Setting it with an item that is not a RecordCommand
    /// throws when ToList runs.
    /// </summary>
    IEnumerable<IRecordCommand> IRecord.Commands { get { return Commands.Cast<IRecordCommand>().AsEnumerable(); } set { Commands = value.Cast<RecordCommand>().ToList(); } }
    #endregion Properties
  }
}
