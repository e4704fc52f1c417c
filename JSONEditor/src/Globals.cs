namespace JSONEditor
{
    static class Globals
    {
        /// <summary>
        /// The DPI the extract wizard renders its canvas at. At 96 one canvas unit is one pixel, so
        /// the saved PNG keeps the image's own pixel size.
        /// </summary>
        public static double mydpivalue = 96;
    }
}
