/*
 * Immutable pair of a red count and a green count. Both are set once in the constructor and only
 * read afterwards.
 */
namespace Common.Models
{
    public class RedGreenCounterValue
    {
        public RedGreenCounterValue(int redCountValue, int greenCountValue)
        {
            RedCountValue = redCountValue;
            GreenCountValue = greenCountValue;
        }

        public int RedCountValue { get; }

        public int GreenCountValue { get; }
    }
}
