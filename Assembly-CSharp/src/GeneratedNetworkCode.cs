/*
 * Serializes int arrays for Mirror as a packed length followed by each packed element, with -1
 * standing for null. For example, [5, 7] is written as 2, 5, 7, and an empty array as 0.
 */
namespace Mirror
{
    public static class GeneratedNetworkCode
    {
        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            int num = reader.ReadPackedInt32();
            // Any negative length reads back as null, which keeps null distinct from an empty
            // array.
            if (num < 0)
            {
                return null;
            }
            int[] array = new int[num];
            for (int i = 0; i < num; i++)
            {
                array[i] = reader.ReadPackedInt32();
            }
            return array;
        }

        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.WritePackedInt32(-1);
                return;
            }
            writer.WritePackedInt32(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                writer.WritePackedInt32(value[i]);
            }
        }
    }
}
