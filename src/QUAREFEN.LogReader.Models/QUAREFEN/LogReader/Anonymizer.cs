/*
 * Masks identifying details in log text: Anonymize first replaces every IPv4-like address, then
 * runs a fixed list of regex substitutions over mail-protocol and DNS lines. Each distinct address
 * text is mapped to a counter-generated address and kept in a dictionary on the instance. As a
 * result, one address gets the same replacement in every call made on the same instance.
 */
namespace QUAREFEN.LogReader
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    internal class Anonymizer : IAnonymizer
    {
        private static readonly Regex IpRegex = new Regex("(?<ip>\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}\\.\\d{1,3})",
                                                          RegexOptions.IgnoreCase | RegexOptions.Multiline |
                                                          RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Keys are the exact matched text. It is never cleared, so it grows with each distinct
        /// address seen.
        /// </summary>
        private readonly Dictionary<string, string> anonymousIps;
        private short blockA;
        private short blockB;
        private short blockC;
        private short blockD;

        public Anonymizer()
        {
            this.anonymousIps = new Dictionary<string, string>();
        }

        public string Anonymize(string content)
        {
            // Addresses are replaced before the command patterns run, so an address inside text
            // that a command pattern later masks still gets a mapping entry.
            content = this.ReplaceIps(content);
            content = this.ReplaceCommands(content);

            return content;
        }

        private string ReplaceIps(string content)
        {
            // Each match is replaced where it stands, so an address inside a longer one (1.2.3.4 in
            // 11.2.3.45) is not replaced there.
            return IpRegex.Replace(content, match => this.GetAnonymousIp(match.Value));
        }

        private string GetAnonymousIp(string ip)
        {
            if (this.anonymousIps.ContainsKey(ip))
            {
                return this.anonymousIps[ip];
            }

            var a = this.CreateAnonymousIp();
            this.anonymousIps.Add(ip, a);

            return a;
        }

        private string CreateAnonymousIp()
        {
            this.blockA++;
            if (this.blockA > 255)
            {
                this.blockA = 0;
                this.blockB++;
            }

            // Each carry check triggers only when the one before it has just pushed this block to
            // 256.
            if (this.blockB > 255)
            {
                this.blockB = 0;
                this.blockC++;
            }

            if (this.blockC > 255)
            {
                this.blockC = 0;
                this.blockD++;
            }

            // The printed order is D.C.B.A, so blockA is the last octet.
            return $"{this.blockD:0}.{this.blockC:0}.{this.blockB:0}.{this.blockA:0}";
        }

        /// <summary>
        /// Each pattern is applied in dictionary order to the whole text. Without
        /// RegexOptions.Multiline, "." stops at line ends, so ".*" masks only the rest of its own
        /// line.
        /// </summary>
        private string ReplaceCommands(string content)
        {
            // ".*" is greedy, so "SENT: 220 .* ESMTP" spans to the last " ESMTP" on its line. The
            // escaped "\\[nl]" matches the literal text "[nl]".
            var replacements = new Dictionary<string, string>
                               {
                                   { "SENT: 220 .* ESMTP", "SENT: 220 ***** ESMTP" },
                                   { "SENT: 250-.*\\[nl]", "SENT: 250-*****[nl]" },
                                   { "RECEIVED: EHLO .*", "RECEIVED: EHLO ****" },
                                   { "RECEIVED: AUTH login .*", "RECEIVED: AUTH login ***" },
                                   { "DNS lookup: [^,]+", "DNS lookup: ******" },
                                   { "DNS MX lookup: .*", "DNS MX lookup: ******" },
                                   { "RECEIVED: MAIL FROM:\\s?<.*@.*>", "RECEIVED: MAIL FROM:<*@*>" },
                                   { "RECEIVED: RCPT TO:\\s?<.*@.*>", "RECEIVED: RCPT TO:<*@*>" },
                                   { "Delivering message from (.*@.*|<Empty>) to .*@[^\\s]+", "Delivering message from *@* to *@*." },
                                   { "RCPT \\(Sender: .*@[^,]+", "RCPT (Sender: *@*" },
                                   { "Server: [^\\s]+", "Server: *******" },
                                   { "RECEIVED: USER .*", "RECEIVED: USER ****" },
                                   { "RECEIVED: [^\\s]+ login \"[^\"]+\" .*", "RECEIVED: ? login \"*****\"" },
                                   { "SENT: \\* (LIST|LSUB) .*", "SENT: * LIST|LSUB ***********************" },
                                   { "RECEIVED: [^\\s]+ (myrights|select|list|getacl) .*", "RECEIVED: ? myrights|select|list|getacl ******" },
                                   { "SENT: \\* MYRIGHTS [^\\s]+", "SENT: * MYRIGHTS ******" },
                                   { "SENT: \\* ACL \".*\"", "SENT: * ACL \"*****\"" }
                               };

            foreach (var pair in replacements)
            {
                // A new Regex is built on every call for each pattern.
                var regex = new Regex(pair.Key);
                // Each pattern runs on the output of the previous one, so later patterns also see
                // earlier replacement text.
                content = regex.Replace(content, pair.Value);
            }

            return content;
        }
    }
}
