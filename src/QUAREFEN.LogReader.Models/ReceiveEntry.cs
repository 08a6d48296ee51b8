/*
 * Records one received client command with an optional command id, the command name and a message,
 * and it keeps the raw log line as a child entry.
 */
namespace QUAREFEN.LogReader.Models
{
    internal class ReceiveEntry : Entry
    {
        public string CommandId { get; }
        public string Command { get; }
        public string Message { get; }

        /// <summary>
        /// The short form leaves CommandId null.
        /// </summary>
        public ReceiveEntry(Entry parent, Line line, string command, string message) : this(parent, line, null, command, message)
        {
        }

        public ReceiveEntry(Entry parent, Line line, string commandId, string command, string message) : base(parent)
        {
            this.CommandId = commandId;
            this.Command = command;
            this.Message = message;

            this.Entries.Add(new UndefinedEntry(this, line));
        }
    }
}
