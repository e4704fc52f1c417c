/*
 * Finds where a reference image appears inside a larger image. It scores every top-left placement
 * with OpenCV normalized correlation and lazily yields each placement at or above a threshold.
 * Both files are read in color, and invalid or missing paths give an empty sequence. Nothing runs
 * until the result is enumerated.
 */
using OpenCvSharp;
using System.Collections.Generic;
using System.IO;

namespace Cef.Replay.Imaging
{
    public static class ImageDetection
    {
        public static IEnumerable<ImageDetectionMatch> FindMatches(string imageSourcePath, string imageToFindPath, float level = 0.8f)
        {
            // A blank path ends the sequence empty instead of throwing.
            if (string.IsNullOrWhiteSpace(imageSourcePath) || string.IsNullOrWhiteSpace(imageToFindPath))
            {
                yield break;
            }

            if (!File.Exists(imageSourcePath) || !File.Exists(imageToFindPath))
            {
                yield break;
            }

            var src = new Mat(imageSourcePath, ImreadModes.Color);
            var template = new Mat(imageToFindPath, ImreadModes.Color);

            try
            {
                // CCoeffNormed gives one score per possible top-left placement, so the map is
                // (src.Cols - template.Cols + 1) by (src.Rows - template.Rows + 1); a 100x80 source
                // and 20x10 reference give 81x71 scores.
                using (var proximityMap = src.MatchTemplate(template, TemplateMatchModes.CCoeffNormed))
                {
                    // MatchTemplate writes a single-channel 32-bit float map, so the values are
                    // read as float.
                    Mat.Indexer<float> proximityMapIndexer = proximityMap.GetGenericIndexer<float>();

                    for (int r = 0; r < proximityMap.Rows; r++)
                    {
                        for (int c = 0; c < proximityMap.Cols; c++)
                        {
                            var similarity = proximityMapIndexer[r, c];
                            // The comparison is inclusive, so with the default level a score of
                            // exactly 0.8 counts, and neighbouring placements around one
                            // occurrence may each pass.
                            if (similarity >= level)
                            {
                                // X is the column and Y is the row of the top-left corner in
                                // source pixels, and the template size completes the rectangle.
                                yield return new ImageDetectionMatch
                                {
                                    Similarity = similarity,
                                    Width = template.Width,
                                    Height = template.Height,
                                    X = c,
                                    Y = r
                                };
                            }
                        }
                    }
                }
            }
            finally
            {
                // This runs when enumeration finishes or when the enumerator is disposed early,
                // for example by a break out of foreach.
                src.Dispose();
                template.Dispose();
            }
        }
    }
}
