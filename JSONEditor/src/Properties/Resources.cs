namespace JSONEditor.Properties
{
    internal class Resources
    {
        /// <summary>
        /// The picture a new image command starts with. No art came with the editor, so it is a
        /// blank white 100 x 50 image, made on each read.
        /// </summary>
        internal static System.Drawing.Image NewPhoto
        {
            get
            {
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(100, 50))
                {
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(System.Drawing.Color.White);
                    }

                    return Util.bitmapToPngImage(bitmap);
                }
            }
        }
    }
}
