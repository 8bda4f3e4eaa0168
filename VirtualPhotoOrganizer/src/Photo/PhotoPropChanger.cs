/*
 * Builds 5x5 float matrices that treat a color as the row vector r, g, b, a, 1, so the fifth row
 * adds an offset to each channel. Each adjustment takes a percent and maps it to a factor through
 * separate slopes for positive and negative values, and CombineMatrices chains two adjustments
 * into one matrix.
 */
using System.Drawing.Imaging;

namespace VirtualPhotoOrganizer.Photo {
    internal static class PhotoPropChanger {
        //grayscale values
        private const float GRAYBLUE = 0.0820f;
        /// <summary>
        /// The three gray weights sum to 1.0, so white stays white and grays keep their level.
        /// </summary>
        private const float GRAYGREEN = 0.6094f;
        private const float GRAYRED = 0.3086f;

        //sepia values
        private const float SEPIABLUE = 0.08f;
        private const float SEPIAGREEN = 0.14f;
        private const float SEPIARED = 0.20f;

        //matrix that inverts colors
        readonly static float[][] invertMatrix = new[]{
                        new[]{ -1f, 0,  0,  0, 0},
                        new[]{ 0,  -1f, 0,  0, 0},
                        new[]{ 0,  0,  -1f, 0, 0},
                        new[]{ 0,  0,  0,   1f, 0},
                        new[]{ 1f, 1f, 1f,  0, 1f}};

        //combines matrices
        public static float[][] CombineMatrices(float[][] m1, float[][] m2) {
            // A null first matrix lets a caller start a chain from nothing; m2 is returned as is,
            // not copied.
            if (m1 == null) {
                return m2;
            }

            var matrix = new[]{
                                 new float[5],
                                 new float[5],
                                 new float[5],
                                 new float[5],
                                 new float[5]};

            // Row-vector product m1 × m2, so a color passed through the result gets m1's change
            // first and then m2's.
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
                    matrix[i][j] = m1[i][0] * m2[0][j] +
                                   m1[i][1] * m2[1][j] +
                                   m1[i][2] * m2[2][j] +
                                   m1[i][3] * m2[3][j] +
                                   m1[i][4] * m2[4][j];

            return matrix;
        }

        //calculates brightness matrix
        public static float[][] GetBrightnessMatrix(int percent) {
            // 0.006 per percent is added to r, g and b; for example, 50 gives +0.3 and -25 gives
            // -0.15.
            var brightnessF = 0.006F * percent;

            var matrix = new[]{
                                 new[]{ 1f, 0,  0,  0, 0},
                                 new[]{ 0,  1f, 0,  0, 0},
                                 new[]{ 0,  0,  1f, 0, 0},
                                 new[]{ 0,  0,  0,  1f, 0},
                                 new[]{ brightnessF, brightnessF , brightnessF, 0,1f}
                                 };
            return matrix;
        }

        //calculates contrast matrix
        public static float[][] GetContrastMatrix(int percent) {
            float contrastF;
            // Positive percents grow quadratically, e.g. 50 gives 0.975² ≈ 0.951; negative ones
            // fall linearly, e.g. -50 gives -0.45.
            if (percent > 0) {
                contrastF = (0.0195f * percent);
                contrastF *= contrastF;
            }
            else {
                contrastF = (0.009f * percent);
            }

            var scale = 1f + contrastF;
            // Subtracting half the change keeps mid gray fixed: 0.5 × (1 + c) − c/2 = 0.5.
            var translate = (contrastF / 2.0f);

            var matrix = new[]{
                                 new[]{ scale,    0,     0,     0,    0},
                                 new[]{ 0,     scale,    0,     0,    0},
                                 new[]{ 0,        0,  scale,   0,    0},
                                 new[]{ 0,        0,     0,     1f,   0},
                                 new[]{-translate,-translate,-translate,0, 1f}};
            return matrix;
        }

        //gets gamma value
        private static float GetGamma(int percent) {
            // For example, 100 gives 0.15 and -40 gives 2.0; percent 0 gives 1, so the matrix is
            // the identity.
            if (percent > 0) {
                return 1f - (0.0085f) * percent;
            }
            return 1f + (0.025f) * -percent;
        }

        //calculates gamma matrix
        public static float[][] GetGammaMatrix(int percent) {
            // The channels are scaled by this reciprocal, linearly; 100 makes each channel about
            // 6.7 times larger.
            var gamma = 1f / GetGamma(percent);
            var f = 1E-08f;


            var matrix = new[]{
                                 new[]{ gamma, 0,        0,        0,    0},
                                 new[]{ 0,     gamma,    0,        0,    0},
                                 new[]{ 0,        0,     gamma,    0,    0},
                                 new[]{ 0,        0,        0,     1f,   0},
                                 new[]{ f,        f,        f,      0,  1f}
                             };
            return matrix;
        }

        //calculates grayscale matrix
        public static float[][] GetGrayscaleMatrix() {
            // Every output channel becomes 0.3086r + 0.6094g + 0.0820b, so the three channels come
            // out equal.
            var matrix = new[]{
                                 new[]{GRAYRED,  GRAYRED  , GRAYRED,   0f,  0f},
                                 new[]{GRAYGREEN,GRAYGREEN, GRAYGREEN, 0f,  0f},
                                 new[]{GRAYBLUE, GRAYBLUE , GRAYBLUE,  0f,  0f},
                                 new[]{ 0f,       0f,       0f,      1f,  0f},
                                 new[]{ 0f,       0f,       0f,      0f,  1f}};
            return matrix;
        }

        //gets the invert colors matrix
        public static float[][] GetInvertMatrix() {
            // The same static array is returned on each call, so changing its entries changes
            // every later result.
            return PhotoPropChanger.invertMatrix;
        }

        //calculates saturation matrix
        public static float[][] GetSaturationMatrix(int percent) {
            float saturation;
            // For example, 50 gives 1.75 and -50 gives 0.625; a factor of 1 leaves colors
            // unchanged.
            if (percent > 0) {
                saturation = (1f + (0.015f * percent));
            }
            else {
                saturation = (1f - (0.0075f * -percent));
            }

            // A pixel with r = g = b = v maps to v × ((1 − s) × 1 + s) = v, so grays are unchanged
            // by any factor.
            var saturationInverse = 1f - (saturation);

            var saturationRed = saturationInverse * GRAYRED;
            var saturationGreen = saturationInverse * GRAYGREEN;
            var saturationBlue = saturationInverse * GRAYBLUE;

            var matrix = new[]{
                              new[]{saturationRed + saturation,  saturationRed , saturationRed  , 0f,  0f},//red
                              new[]{saturationGreen,saturationGreen + saturation,saturationGreen,0f,  0f},//green
                              new[]{saturationBlue, saturationBlue , saturationBlue+saturation,  0f,  0f},//blue
                              new[]{ 0f,       0f,       0f,                          1f,       0f},//alpha
                              new[]{ 0f,       0f,       0f,                          0f,       1f}};//translation
            return matrix;
        }

        //calculates sepia matrix
        public static float[][] GetSepiaMatrix() {
            // The darkening row comes first in the product, so colors are lowered by 0.15 before
            // the grayscale weights are applied.
            var matrix = PhotoPropChanger.GetBrightnessMatrix(-25);

            var sepiaMatrix = new[]{
                new[]{GRAYRED,  GRAYRED  , GRAYRED,   0f,0f},
                new[]{GRAYGREEN,GRAYGREEN, GRAYGREEN, 0f,0f},
                new[]{GRAYBLUE, GRAYBLUE , GRAYBLUE,  0f,0f},
                new[]{ 0f,       0f,       0f,        1f,0f},
                new[]{ SEPIARED, SEPIAGREEN,SEPIABLUE,0f,1f}};//sepia matrix

            // Because the weights sum to 1, the combined offset row is the sepia row minus 0.15:
            // 0.05, -0.01 and -0.07 for r, g and b.
            return PhotoPropChanger.CombineMatrices(matrix,  sepiaMatrix);
        }
    }
}
