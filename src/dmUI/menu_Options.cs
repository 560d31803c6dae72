/*
 * Declares an empty menu type in the dmUI namespace that only inherits GameMenu.
 */
using dmUI;

namespace dmUI
{
    public class menu_Options : GameMenu
    {
    }
}
