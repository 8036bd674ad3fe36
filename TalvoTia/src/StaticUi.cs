namespace TalvoTia
{
    /// <summary>
    /// Fixed sizes of the layout that the views compute with, in device-independent units.
    /// </summary>
    public static class StaticUi
    {
        public const double HOME_ELEMENT_HORIZONTAL_MARGIN = 30;
        public const double HOME_ELEMENT_VERTICAL_MARGIN = 20;
        public const double HOME_HEADING_VERTICAL_MARGIN = 10;
        public const double HOME_ERROR_VERTICAL_MARGIN = 10;
        public const double HOME_BANNER_CAROUSEL_ITEM_HORIZONTAL_MARGIN = 10;
        public const double HOME_STORE_CAROUSEL_ITEM_HORIZONTAL_MARGIN = 10;
        public const double TAB_BAR_HEIGHT = 56;
        public const double TAB_BAR_BUTTON_SHIFT_Y = 16;
    }
}
