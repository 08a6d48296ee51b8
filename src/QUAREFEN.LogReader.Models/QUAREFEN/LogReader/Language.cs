/*
 * Exposes this log format to the host through a display name, a check that a file's first line has
 * the expected shape, a reader capped at a line count, and an anonymizer.
 */
namespace QUAREFEN.LogReader
{
    using QUAREFEN.Core.Dependency;

    public class Language : ILanguage
    {
        public string Name
        {
            get { return "hMailserver v5.6.4"; }
        }

        public bool CanRead(string fileName)
        {
            // The temporary reader is disposed after the check; its CanRead opens a separate
            // stream of its own.
            using (var reader = new Reader(fileName))
            {
                return reader.CanRead();
            }
        }

        public LanguageReader GetReader(string fileName, int maxLines)
        {
            return new Reader(fileName, maxLines);
        }

        public IAnonymizer GetAnonymizer()
        {
            return new Anonymizer();
        }
    }
}
