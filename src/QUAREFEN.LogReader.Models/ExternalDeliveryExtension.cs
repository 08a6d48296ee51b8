/*
 * Recognizes the opening line of an external delivery. A message starting "DNS MX lookup" yields a
 * factory for ExternalDeliveryEntry under the given DeliverMailEntry, and any other line yields
 * CreatableResult.False.
 */
using System;

namespace QUAREFEN.LogReader.Models
{
    static class ExternalDeliveryExtension
    {
        public static CreatableResult ExternalDelivery(this Line line, DeliverMailEntry entry)
        {
            if (line.Message.StartsWith("DNS MX lookup"))
            {
                return CreatableResult.True(p => new ExternalDeliveryEntry(entry, line), true, true);
            }

            return CreatableResult.False();
        }
    }
}
