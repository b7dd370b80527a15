/*
 * Adds a gap size to an int offset as an extension method. For example, 5.AddGap(3) returns 8.
 */
namespace Advanced.Domain.Entities.Constants
{
    public static class Extensoes
    {
        public static int AddGap(this int offset, int gapSize)
        {
            return offset + gapSize;
        }
    }
}
