/*
 * Matches a line against SessionEntryExtension.CreateSessionRegex. On a match, its sessionId group
 * and the given messageId feed a factory for ExternalDeliverySessionEntry under parent p;
 * otherwise the result is CreatableResult.False.
 */
namespace QUAREFEN.LogReader.Models
{
    static class ExternalDeliverySessionExtension
    {
        public static CreatableResult ExternalDeliverySession(this Line line, string messageId)
        {
            var part = SessionEntryExtension.CreateSessionRegex.Match(line.Message);
            if (!part.Success)
            {
                return CreatableResult.False();
            }

            var sessionId = part.Groups["sessionId"].Value;
            return CreatableResult.True(p => new ExternalDeliverySessionEntry(p, line, sessionId, messageId), true, true);
        }
    }
}
