/*
 * Static helpers for int flag masks: Set ORs bits in, Clear masks them out, IsSet is true only
 * when every bit of nBit is set, and Zero ignores its input.
 */
namespace Quarono
{
    class BitMap
    {
        public static int Zero(int nSource)
        {
            return 0;
        }
        public static int Set(int nSource, int nBit)
        {
            return nSource | nBit;
        }
        public static bool IsSet(int nSource, int nBit)
        {
            return nBit == (nSource & nBit);
        }
        public static int Clear(int nSource, int nBit)
        {
            return nSource & ~nBit;
        }
    }
}
