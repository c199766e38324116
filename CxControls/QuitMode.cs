using System;

namespace CxControls
{
    /// <summary>
    /// How a dialog, picker or popup may be left besides its own buttons; the flags combine.
    /// Modal (0) leaves it only through the content (and disables the host meanwhile);
    /// ByMouseRightClick leaves it at a right click in it.
    /// </summary>
    [Flags]
    public enum QuitMode
    {
        Modal = 0,
        Escape = 1,
        ClickIn = 2,
        ClickOut = 4,
        DOUBLEQUIT = 8,
        SeeMouse = 16,
        ByMouseRightClick = 32,
    }
}
