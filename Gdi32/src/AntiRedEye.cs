using System;
using System.Drawing;


namespace Gdi32 {
    /// <summary>
    /// Removes the red-eye effect from an area of a 24- or 32-bit HBITMAP. A pixel counts as red
    /// when its red channel clearly exceeds both green and blue; such a pixel loses its red and
    /// becomes a dark neutral built from its green and blue.
    /// </summary>
    public class AntiRedEye {
        /// <summary>
        /// tolerance (0..100) sets how far red must exceed the larger of green and blue: 100 takes
        /// any pixel with red above both, 50 needs twice the larger, 0 three times. saturation
        /// (0..100) is the share of the green/blue colour that is kept around the neutral grey; 0
        /// gives pure grey. Example: (200, 30, 40) at tolerance 50, saturation 0 becomes
        /// (35, 35, 35). The area is clipped to the bitmap.
        /// </summary>
        public unsafe void RemoveRedEyeEffect(HBITMAP hBitmap, Rectangle selArea, int tolerance, int saturation) {
            Rectangle area = Rectangle.Intersect(selArea, new Rectangle(0, 0, hBitmap.Width, hBitmap.Height));

            for (int y = area.Top; y < area.Bottom; y++) {
                for (int x = area.Left; x < area.Right; x++) {
                    // Both the 24- and the 32-bit layout start a pixel with blue, green, red, so
                    // RGBColor fits either; alpha is not touched.
                    RGBColor* p = (RGBColor*)hBitmap.GetPixel(x, y);

                    int max = Math.Max(p->g, p->b);
                    if (p->r * 50 <= max * (150 - tolerance)) {
                        continue;
                    }

                    int neutral = (p->g + p->b) / 2;
                    p->r = (byte)neutral;
                    p->g = (byte)(neutral + (p->g - neutral) * saturation / 100);
                    p->b = (byte)(neutral + (p->b - neutral) * saturation / 100);
                }
            }
        }

        /// <summary>
        /// A red-eye fix remembered with its settings, so it can be applied again later, for
        /// example after the image was reloaded.
        /// </summary>
        public class AntiRedEyeArea {
            private Rectangle selArea;
            private int tolerance;
            private int saturation;

            public AntiRedEyeArea(Rectangle selArea, int tolerance, int saturation) {
                this.selArea = selArea;
                this.tolerance = tolerance;
                this.saturation = saturation;
            }

            public Rectangle SelArea {
                get { return selArea; }
                set { selArea = value; }
            }

            public void RemoveRedEyeEffect(HBITMAP hBitmap, AntiRedEye remover) {
                remover.RemoveRedEyeEffect(hBitmap, selArea, tolerance, saturation);
            }
        }
    }
}
