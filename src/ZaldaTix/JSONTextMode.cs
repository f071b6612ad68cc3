/*
 * Text formatting choices for JSON: Compact (0) or Indent (1).
 */
namespace ZaldaTix
{
    public enum JSONTextMode
    {
        Compact = 0,
        Indent = 1,
    }
}
