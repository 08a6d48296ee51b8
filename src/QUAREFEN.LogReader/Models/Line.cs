/*
 * Base for parsed log lines. It holds only the message text, which the debugger also displays.
 */
using QUAREFEN.Core.Client;
using QUAREFEN.Core;
using System.Diagnostics;

namespace QUAREFEN.LogReader.Models
{
    [DebuggerDisplay("{Message}")]
    public abstract class Line
    {
        public string Message { get; set; }
    }
}
