/*
 * Maps the JSON reply to a login call: a status holding a numeric code and message, and a data
 * string that callers return or forward when the code is 0.
 */
namespace Quarono.Lib
{
    public class JM2kRet_Login
    {
        public mStatus status { get; set; }
        public string data { get; set; }

        public class mStatus
        {
            public int code { get; set; }
            public string message { get; set; }
        }
    }
}
