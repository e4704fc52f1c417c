using System.IO;
using Cef.Replay.Imaging;
using OpenCvSharp;
using Xunit;

namespace Cef.MyRecorder.Tests
{
    public class ImageDetectionTests : TempFolderTest
    {
        [Fact]
        public void FindsCutOutInItsPicture()
        {
            string picture = Path.Combine(Folder, "picture.png");
            string cutOut = Path.Combine(Folder, "cutout.png");
            using (var mat = new Mat(120, 160, MatType.CV_8UC3))
            {
                Cv2.Randu(mat, Scalar.All(0), Scalar.All(255));
                Cv2.ImWrite(picture, mat);
                using (var part = new Mat(mat, new Rect(70, 40, 30, 20)))
                {
                    Cv2.ImWrite(cutOut, part);
                }
            }

            ImageDetectionMatch match = Assert.Single(ImageDetection.FindMatches(picture, cutOut, 0.9f));

            Assert.Equal((70d, 40d, 30, 20), (match.X, match.Y, match.Width, match.Height));
            Assert.True(match.Similarity > 0.99f);
        }

        [Fact]
        public void FindMatchesYieldsNothingForMissingFile()
        {
            string cutOut = Path.Combine(Folder, "cutout.png");
            File.WriteAllBytes(cutOut, new byte[0]);

            Assert.Empty(ImageDetection.FindMatches(Path.Combine(Folder, "missing.png"), cutOut));
        }
    }
}
