using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace Wallpaper_Animator.Tests
{
    public class JSONTests
    {
        [Fact]
        public void SavedProjectAndPlaylistComeBackUnderAGermanCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string path = Path.GetTempFileName();
            try
            {
                Dictionary<string, object> project = new Dictionary<string, object>();
                JSON.JSON.addString(project, "Main File", "\\Projects\\The \"Best\" One\\scene.mp4");
                JSON.JSON.addInt(project, "Audio Mode", 1);
                JSON.JSON.addDouble(project, "Volume", 0.75);
                JSON.JSON.addBool(project, "Enabled", true);
                JSON.JSON.Save(project, path);
                Dictionary<string, object> read = JSON.JSON.getData(File.ReadAllText(path));
                Assert.Equal(project, read);
                Assert.IsType<int>(read["Audio Mode"]);
                Assert.IsType<double>(read["Volume"]);
                Assert.IsType<bool>(read["Enabled"]);

                Dictionary<string, object> playlist = new Dictionary<string, object>();
                JSON.JSON.addString(playlist, "Name", "Evening");
                JSON.JSON.addJson(playlist, "Projects");
                JSON.JSON.addInt(playlist["Projects"] as Dictionary<string, object>, "Length", 2);
                JSON.JSON.addString(playlist["Projects"] as Dictionary<string, object>, "0", "\\Projects\\Sea");
                JSON.JSON.addString(playlist["Projects"] as Dictionary<string, object>, "1", "\\Projects\\Sky");
                JSON.JSON.addInt(playlist, "Mode", 0);
                // A value put back after reading, as the project page saves it.
                playlist["Volume"] = 0.75;
                JSON.JSON.Save(playlist, path);
                read = JSON.JSON.getData(File.ReadAllText(path));
                Assert.Equal(new[] { "Name", "Projects", "Mode", "Volume" }, read.Keys);
                Assert.Equal(playlist["Projects"], read["Projects"]);
                Assert.IsType<int>((read["Projects"] as Dictionary<string, object>)["Length"]);
                Assert.Equal(0.75, read["Volume"]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        [Fact]
        public void HandWrittenJsonIsRead()
        {
            Dictionary<string, object> read = JSON.JSON.getData("{\r\n  \"Name\" : \"Say \\\"caf\\u00e9\\\"\\\\\\nnow\",\n\t\"Screen\": -2 ,\"Fade\":1.5e1, \"Inner\" : { } , \"Off\":false\n}\n");
            Assert.Equal("Say \"café\"\\\nnow", read["Name"]);
            Assert.Equal(-2, read["Screen"]);
            Assert.Equal(15.0, read["Fade"]);
            Assert.Empty(read["Inner"] as Dictionary<string, object>);
            Assert.False((bool)read["Off"]);
        }
    }
}
