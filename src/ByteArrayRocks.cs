using System.Collections.Generic;

namespace Byte_Array
{
    public static class ByteArrayRocks
    {
        /// <summary>
        /// Returns, in ascending order, each position p with start &lt;= p &lt; end where candidate
        /// occurs in self. An end of -1 searches to the end of the array; a maxCount of -1 finds
        /// every occurrence.
        /// </summary>
        public static int[] Locate(this byte[] self, byte[] candidate, int start, int maxCount, int end)
        {
            List<int> found = new List<int>();
            // The last position that still leaves room for the whole candidate.
            int limit = self.Length - candidate.Length + 1;
            if (end > -1 && end < limit)
                limit = end;

            for (int p = start; p < limit && (maxCount < 0 || found.Count < maxCount); p++)
            {
                if (isMatch(self, candidate, p))
                    found.Add(p);
            }
            return found.ToArray();
        }

        private static bool isMatch(byte[] self, byte[] candidate, int position)
        {
            for (int i = 0; i < candidate.Length; i++)
            {
                if (self[position + i] != candidate[i])
                    return false;
            }
            return true;
        }
    }
}
