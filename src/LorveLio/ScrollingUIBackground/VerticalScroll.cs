/*
 * Vertical scroll direction values, with None as a third option beside Up and Down.
 */
namespace LorveLio.ScrollingUIBackground
{
    public enum VerticalScroll
    {
        Up,
        Down,
        None
    }
}
