using System.Text;

namespace LGSE.Helpers
{
    /// <summary>
    /// StringBuilder helpers for text redrawn every frame.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the number in decimal, with a leading '-' when negative, one character at a time,
        /// so no string is made.
        /// </summary>
        public static void AppendWithoutGarbage(this StringBuilder builder, int number)
        {
            // Worked on the negative value, which holds int.MinValue as well.
            if (number < 0)
            {
                builder.Append('-');
            }
            else
            {
                number = -number;
            }

            int start = builder.Length;
            do
            {
                builder.Append((char)('0' - number % 10));
                number /= 10;
            }
            while (number != 0);

            // The digits went in lowest first: reverse them in place.
            for (int i = start, j = builder.Length - 1; i < j; i++, j--)
            {
                char c = builder[i];
                builder[i] = builder[j];
                builder[j] = c;
            }
        }
    }
}
