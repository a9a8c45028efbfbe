namespace Common.Models
{
    /// <summary>
    /// The two counts of a red/green counter, e.g. failed and passed checks.
    /// </summary>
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
