/*
 * Text sink: callers hand text to AppendText.
 */
namespace TalriTia
{
    public interface TextDisplayer
    {
        void AppendText( string text );
    }
}
