/*
 * Kinds of JSON node, numbered from 1, with Custom set apart at 255.
 */
namespace ZaldaTix
{
    public enum JSONNodeType
    {
        Array = 1,
        Object = 2,
        String = 3,
        Number = 4,
        NullValue = 5,
        Boolean = 6,
        None = 7,
        Custom = 255,
    }
}
