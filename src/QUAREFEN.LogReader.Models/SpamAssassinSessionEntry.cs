/*
 * Follows a SpamAssassin scan session through a fixed order of log lines, from session creation to
 * its end.
 */
using System;
using System.Linq;

using QUAREFEN.Core;

using QUAREFEN.LogReader.Models;

namespace QUAREFEN.LogReader.Models
{
    internal class SpamAssassinSessionEntry : Entry
    {
        public string Id { get; private set; }
        public SpamAssassinSessionEntry(Entry parent)
            : base(parent)
        {
            // Id is read inside the later lambdas when they run, so every step after this one sees
            // the id stored by OnSessionCreated.
            Next.Require(l => l.CreateSession().OnSuccess(OnSessionCreated));
            Next.Require(l => l.StartsWith("Connecting to"));
            Next.Optional(l => l.Connect(Id));
            Next.Require(l => l.StartsWith($"Sending message to SpamAssassin. Session {Id}"));
            Next.Require(l => l.StartsWith($"Parsing response from SpamAssassin. Session {Id}"));
            Next.Require(l => l.StartsWith("SA - Copy+Delete used"));
            Next.Require(l => l.EndSession(Id));
        }

        private void OnSessionCreated(Entry entry)
        {
            Id = entry.CastTo<CreateSessionEntry>().Id;
        }
    }
}
