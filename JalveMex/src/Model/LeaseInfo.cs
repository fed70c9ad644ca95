/*
 * A plain record with no logic. It holds an enable flag and a serial string, plus two groups of
 * the same shape, each with a flag, a start time, a duration and a code.
 */
namespace JalveMex.Model
{
    public class LeaseInfo
    {
        public bool bEnable { get; set; }
        public string SN { get; set; }
        public bool bFirst { get; set; }
        public string FirstStartTime { get; set; }
        public int FirstDuration { get; set; }
        public string FirstCode { get; set; }
        public bool bSecond { get; set; }
        public string SecondStartTime { get; set; }
        public int SecondDuration { get; set; }
        public string SecondCode { get; set; }
    }
}
