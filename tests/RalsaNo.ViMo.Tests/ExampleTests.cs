/*
 * Runs the example's Main on the sample solution and image, with the console redirected into a
 * writer. It then checks one printed edge, one printed box and two pixels of the written drawing.
 * A final call with one argument checks the usage exit code.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using OpenCvSharp;
using RalsaNo.ViMo.Example;

namespace RalsaNo.ViMo.Tests;

public class ExampleTests
{
    /// <summary>
    /// CallerFilePath fills here with this source file's path at compile time, so the samples are
    /// found from the source tree whatever the working directory is.
    /// </summary>
    private static string Sample(string name, [CallerFilePath] string here = "")
        => Path.Combine(Path.GetDirectoryName(here)!, "..", "..", "examples", "RalsaNo.ViMo.Example", name);

    [Fact]
    public void ExamplePrintsAndDrawsTheBoxesItFinds()
    {
        var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        var printed = new StringWriter();
        var console = Console.Out;
        Console.SetOut(printed);
        try
        {
            Assert.Equal(0, Program.Main(new[] { Sample("sample.solution"), Sample("sample.png"), "det", output }));
        }
        finally
        {
            // Restoring the console in finally keeps later tests writing to the real output even
            // if Main throws.
            Console.SetOut(console);
        }
        Assert.Contains("edge det -> cls", printed.ToString());
        Assert.Contains("foreground: 36,24 20x16", printed.ToString());
        using var drawn = Cv2.ImRead(output);
        File.Delete(output);
        // At takes row then column. Row 24 is the top edge of the printed box 36,24 20x16 and
        // column 40 lies within its width, so the outline sets the first channel to 255. Row 30 is
        // inside the box, where the image's own 200 remains.
        Assert.Equal(255, drawn.At<Vec3b>(24, 40).Item0);
        Assert.Equal(200, drawn.At<Vec3b>(30, 40).Item0);

        Assert.Equal(2, Program.Main(new[] { Sample("sample.solution") }));
    }
}
