/*
 * Receives decoded rows: start, one writeLine per row, then finish.
 */
namespace SharpPNG
{
    public interface IPngImageOutput
    {
        void start(Png png);

        void writeLine(byte[] data, int offset);

        void finish();
    }
}
