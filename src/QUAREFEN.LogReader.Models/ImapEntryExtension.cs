/*
 * Helpers that turn IMAP log lines into grammar results. Each matcher returns
 * CreatableResult.False for a null line, so calls chained on a failed Imap() cast simply do not
 * match.
 */
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
    internal static class ImapEntryExtension
    {
        /// <summary>
        /// Case-insensitive, so a message like RECEIVED: 0001 login "user" *** yields commandId
        /// 0001 and username user; an empty quoted name also matches.
        /// </summary>
        private static readonly Regex LoginRegex = new Regex(
            "^RECEIVED:\\s(?<commandId>\\w+)\\slogin\\s\"(?<username>[^\"]*)\"\\s\\*\\*\\*$"
            , RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static ImapLine Imap(this Line line)
        {
            return line as ImapLine;
        }

        //RECEIVED: 0001 Login "redacted_email" ***
        public static CreatableResult ReceiveLogin(this ImapLine line, string sessionId)
        {
            if (line == null || line.SessionId != sessionId)
            {
                return CreatableResult.False();
            }

            var match = LoginRegex.Match(line.Message);
            if (!match.Success)
            {
                return CreatableResult.False();
            }

            var commandId = match.Groups["commandId"].Value;
            var username = match.Groups["username"].Value;
            // The entry carries LOGIN as its command and the user name as its Message, which is
            // what the IMAP entry's SetUsername reads.
            return CreatableResult.True(
                p => new ReceiveEntry(p, line, commandId, "LOGIN", username), 
                true, 
                true);
        }

        //The client has timed out. Session: hMailServer_3
        public static CreatableResult Timeout(this Line line, string sessionId)
        {
            // Matches only the exact notice text followed by this session id, with nothing before
            // or after.
            if (line == null || line.Message != "The client has timed out. Session: " + sessionId)
            {
                return CreatableResult.False();
            }

            return CreatableResult.True(
                p => new UndefinedEntry(p, line), 
                true, 
                true);
        }
    }
}
