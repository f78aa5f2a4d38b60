/*
 * Joins strings with a separator placed only between them, so {"a","b"} with " " gives "a b", and
 * an empty array gives "".
 */
using System.Linq;
using System.Text;

namespace PrineVio
{
    public class Strings
    {
        public static string ConcatWith(string[] Strings, string With = " ")
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < Strings.Length; i++)
            {
                sb.Append(Strings[i]);
                if (i + 1 != Strings.Length) sb.Append(With);
            }

            return sb.ToString();
        }
    }
}
