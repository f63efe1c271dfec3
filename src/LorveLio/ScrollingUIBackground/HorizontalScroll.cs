/*
 * Horizontal scroll direction values, with None as a third option beside Left and Right.
 */
namespace LorveLio.ScrollingUIBackground
{
    public enum HorizontalScroll
    {
        Left,
        Right,
        None
    }
}
