/*
 * Round-trips Record objects through the JSON-file and compressed-archive extensions. EveryCommand
 * builds a record with one command of each type, in the same order as Tags, so the loaded Type
 * tags can be checked against that array by position. Load wraps FromJsonFile, which fills a
 * Record that already exists. Each test works inside the Folder that TempFolderTest creates, so a
 * directory listing sees only the files that test made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Cef.Replay.Model;
using Cef.Replay.Model.Extensions;
using Xunit;
using Record = Cef.Replay.Model.Record;

namespace Cef.MyRecorder.Tests
{
    public class RecordFileTests : TempFolderTest
    {
        /// <summary>
        /// Assert.Equal compares sequences element by element, so this order must match the order
        /// of the commands in EveryCommand.
        /// </summary>
        private static readonly string[] Tags =
        {
            "Parameter", "CopyText", "PasteText", "Download", "SelectFileToUpload", "Mouse", "Image",
            "Navigate", "Screenshot", "WindowSize", "Selectbox", "TypeChar", "TypeText", "Wait"
        };

        /// <summary>
        /// Only the ImageCommand uses image, so callers can point it at a file that exists or at a
        /// path that does not.
        /// </summary>
        private static Record EveryCommand(string image)
        {
            return new Record
            {
                CreationDate = DateTime.Today,
                Commands = new List<RecordCommand>
                {
                    new ParameterCommand { Name = "user", Value = "bob" },
                    new CopyTextCommand { Text = "copied" },
                    new PasteTextCommand { Text = "pasted" },
                    new DownloadCommand { Url = "https://example.org/f.zip", StoreFile = DownloadCommandStoreFileMode.Yes },
                    new SelectFileToUploadCommand { File = "upload.txt" },
                    new MouseCommand { Mode = MouseCommandKind.Click, Button = 1, X = 10, Y = 20 },
                    new ImageCommand { Mode = ImageCommandKind.TypeAndImage, Image = image, ConfidenceLevel = 0.9f, Value = "typed" },
                    new NavigateCommand { Url = "https://example.org/" },
                    new ScreenshotCommand { File = "shot.png", Mode = ScreenshotCommandMode.Full },
                    new WindowSizeCommand { WindowWidth = 800, WindowHeight = 600, BrowserWidth = 780, BrowserHeight = 500 },
                    new SelectboxCommand { Mode = MouseCommandKind.Click, X = 5, Y = 6, Value = "option" },
                    new TypeCharCommand { KeyCode = 65, ShiftKeyPressed = true },
                    new TypeTextCommand { Text = "hello", Comment = "greeting" },
                    new WaitCommand { Delay = 250 }
                }
            };
        }

        private static Record Load(string file)
        {
            var record = new Record();
            record.FromJsonFile(file);
            return record;
        }

        [Fact]
        public void SavesAndLoadsEveryCommandTypeAsJson()
        {
            Record saved = EveryCommand(Path.Combine(Folder, "picture.png"));
            // ToJsonFile returns the path it wrote, and loading from that path is expected to set
            // Filepath to the same string.
            string file = saved.ToJsonFile(Path.Combine(Folder, "record.json"));

            Record loaded = Load(file);

            Assert.Equal(file, loaded.Filepath);
            Assert.Equal(saved.CreationDate, loaded.CreationDate);
            // Checking the tags and the loaded CLR types separately catches a tag that is written
            // correctly but read back into the wrong class.
            Assert.Equal(Tags, loaded.Commands.Select(c => c.Type));
            Assert.Equal(saved.Commands.Select(c => c.GetType()), loaded.Commands.Select(c => c.GetType()));
            // Every value that was written comes back: saving the loaded record gives the same JSON.
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(loaded.ToJsonFile(Path.Combine(Folder, "again.json"))));
        }

        [Fact]
        public void ArchivesRecordWithItsImageAndLoadsItBack()
        {
            string image = Path.Combine(Folder, "picture.png");
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });

            // The returned path must equal the path given, and afterwards Folder must hold only
            // the image and the archive, so no loose record.json is left beside them.
            string archive = EveryCommand(image).ToCompressedFile(Path.Combine(Folder, "record.xkts"));

            Assert.Equal(Path.Combine(Folder, "record.xkts"), archive);
            // The names are sorted because GetFileSystemEntries returns them in no guaranteed
            // order.
            Assert.Equal(new[] { "picture.png", "record.xkts" }, Directory.GetFileSystemEntries(Folder).Select(Path.GetFileName).OrderBy(n => n));
            string unpacked = Path.Combine(Folder, "unpacked");
            ZipFile.ExtractToDirectory(archive, unpacked);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(unpacked, "picture.png")));
            Record loaded = Load(Path.Combine(unpacked, "record.json"));
            Assert.Equal(Tags, loaded.Commands.Select(c => c.Type));
            // Inside the archive the image path is reduced to its file name, so the JSON refers to
            // the picture.png entry stored next to it.
            Assert.Equal("picture.png", loaded.Commands.OfType<ImageCommand>().Single().Image);
        }

        [Fact]
        public void ArchiveSkipsImagesThatNoLongerExist()
        {
            // The initializer adds to the Commands list that Record already holds instead of
            // replacing it.
            var record = new Record { Commands = { new ImageCommand { Mode = ImageCommandKind.Click, Image = Path.Combine(Folder, "gone.png") } } };

            string archive = record.ToCompressedFile(Path.Combine(Folder, "record.xkts"));

            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                // When the image file is missing, the archive is still written, with record.json
                // as its only entry.
                Assert.Equal("record.json", Assert.Single(zip.Entries).Name);
            }
        }

        [Fact]
        public void LoadRejectsUnknownTypeTag()
        {
            string file = Path.Combine(Folder, "record.json");
            // The known Navigate tag comes before the unknown one, so reading has to get past a
            // valid command before it fails.
            File.WriteAllText(file, "{\"CreationDate\":\"2024-01-02\",\"Commands\":[{\"Type\":\"Navigate\"},{\"Type\":\"Teleport\"}]}");

            var error = Assert.Throws<InvalidOperationException>(() => Load(file));

            // The error message must quote the unknown tag in single quotes.
            Assert.Contains("'Teleport'", error.Message);
        }
    }
}
