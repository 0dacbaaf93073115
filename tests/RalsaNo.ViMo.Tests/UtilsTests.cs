/*
 * Checks the Utils helpers on responses from a real detection module and on a hand-built one with
 * a triangle and a diamond. The helpers covered are AnyResponse wrapping, outline drawing, boxes,
 * minimum-area rectangles, masks and RoiAlign. The logging test changes the process-wide
 * LoggerConfig and CustomLogger and resets both in finally. The last test checks that licence
 * calls fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenCvSharp;
using RalsaNo.ViMo;

namespace RalsaNo.ViMo.Tests;

public class UtilsTests
{
    /// <summary>
    /// Builds a one-module solution for each call. The returned response is used after both the
    /// module and the solution are disposed.
    /// </summary>
    private static DetectionResponse Detect(Mat image)
    {
        using var solution = Drawn.Solution("module det Detection\n");
        using var module = solution.CreateModule<IDetectionModule>("det", false, 0);
        module.Run(new Request(image), out DetectionResponse rsp);
        return rsp;
    }

    /// <summary>
    /// A hand-built response, so the geometry helpers can be checked without running a module.
    /// </summary>
    private static DetectionResponse Shapes() => new()
    {
        Type = ModuleType.Detection,
        Roi = new Rect(0, 0, 100, 80),
        Boxes = new List<DetBox>
        {
            new() { Label = "triangle", BoundingBox = new List<Point2f> { new(10, 10), new(30, 10), new(10, 30) } },
            new() { Label = "diamond", BoundingBox = new List<Point2f> { new(60, 40), new(70, 50), new(60, 60), new(50, 50) } },
        },
    };

    [Fact]
    public void AnyResponseOfATypedResponseHoldsItsItems()
    {
        var any = new AnyResponse(Detect(Drawn.Image()));
        Assert.Equal(ModuleType.Detection, any.Type);
        Assert.Equal(new Rect(0, 0, 100, 80), any.Roi);
        Assert.Equal(new[] { ("foreground", 1f), ("foreground", Drawn.ScoreB) }, any.Annotations.Select(a => (a.Label, a.Score)));
        // The first point of B's annotation is its top-left corner.
        Assert.Equal(new Point2f(Drawn.B.X, Drawn.B.Y), any.Annotations.Last().Points.First());
    }

    [Fact]
    public void VisualizeDrawsTheOutlinesOnly()
    {
        var image = Drawn.Image();
        Utils.Visualize(Detect(image), ref image);
        // On B's top row and on row Bottom, just below its last filled row, the outline sets a
        // channel to 255. Inside B the 200 fill is untouched, and a background pixel keeps its
        // third channel at 0.
        Assert.Equal(255, image.At<Vec3b>(Drawn.B.Y, Drawn.B.X + 5).Item0);
        Assert.Equal(255, image.At<Vec3b>(Drawn.B.Bottom, Drawn.B.X + 5).Item1);
        Assert.Equal(200, image.At<Vec3b>(Drawn.B.Y + 5, Drawn.B.X + 5).Item0);
        Assert.Equal(0, image.At<Vec3b>(5, 50).Item2);
    }

    [Fact]
    public void BoxesAndMinAreaRectsFollowThePolygons()
    {
        var boxes = Utils.ConvertResponseToBoundingBox(Shapes()).ToList();
        // Triangle: x and y both span 10..30, giving Rect(10,10,20,20). Diamond: x spans 50..70
        // and y 40..60, giving Rect(50,40,20,20).
        Assert.Equal(new[] { Tuple.Create("triangle", new Rect(10, 10, 20, 20)), Tuple.Create("diamond", new Rect(50, 40, 20, 20)) }, boxes);

        var rotated = Utils.ConvertResponseToMinAreaRect(Shapes()).ToList();
        Assert.Equal("diamond", rotated[1].Item1);
        Assert.Equal(45f, rotated[1].Item2.Angle, 3);
        Assert.Equal(new Point2f(60, 50), rotated[1].Item2.Center);
        // The diamond is a square turned 45° about (60,50), with side √(10² + 10²) = √200 ≈ 14.14.
        // The right triangle's tightest rectangle has area 20*20 = 400.
        Assert.Equal(Math.Sqrt(200), rotated[1].Item2.Size.Width, 3);
        Assert.Equal(400f, rotated[0].Item2.Size.Width * rotated[0].Item2.Size.Height, 2);
    }

    [Fact]
    public void MasksAre255InsideThePolygonOnly()
    {
        var boxes = Utils.ConvertResponseToBoundingBoxAndMask(Shapes()).ToList();
        var triangle = boxes[0];
        Assert.Equal(("triangle", new Rect(10, 10, 20, 20)), (triangle.Label, triangle.Roi));
        Assert.Equal(new Size(20, 20), triangle.RoiMask.Size());
        Assert.Equal(255, triangle.RoiMask.At<byte>(1, 1));
        // The mask has its rectangle's size. In local coordinates the triangle is
        // (0,0),(20,0),(0,20), so (1,1) is inside it, while (18,18) lies past the hypotenuse
        // because 18 + 18 > 20.
        Assert.Equal(0, triangle.RoiMask.At<byte>(18, 18));

        var diamond = Utils.ConvertResponseToMinAreaRectAndMask(Shapes()).Last();
        Assert.Equal("diamond", diamond.Label);
        Assert.Equal(45f, diamond.RotatedRoi.Angle, 3);
        Assert.Equal(new Size(14, 14), diamond.RoiMask.Size());
        // The rotated rectangle is the diamond itself, so its 14x14 mask (√200 truncated) is
        // filled entirely.
        Assert.Equal(14 * 14, Cv2.CountNonZero(diamond.RoiMask));
    }

    [Fact]
    public void RoiAlignShiftsAndPads()
    {
        // The rectangle moves by the point and grows by the size on every side. x is 10 + 1 − 3 =
        // 8, y is 20 + 4 − 3 = 21, the width is 30 + 2*3 = 36 and the height is 40 + 2*3 = 46.
        Assert.Equal(new Rect(8, 21, 36, 46), Utils.RoiAlign(new Rect(10, 20, 30, 40), new Point(1, 4), new Size(3, 3)));
    }

    private sealed class Lines : ILogger
    {
        public readonly List<(LogLevel Level, string Text)> Seen = new();
        /// <summary>
        /// Log locks the list, and the assertions take the same lock to read it.
        /// </summary>
        public void Log(LogLevel level, string message) { lock (Seen) Seen.Add((level, message)); }
    }

    [Fact]
    public void LoggingGoesToTheFileAndTheCustomLoggerAtItsLevel()
    {
        var path = Path.GetTempFileName();
        var lines = new Lines();
        try
        {
            Utils.LoggerConfig = new LoggerConfig { Level = LogLevel.Debug, FilePath = path };
            Assert.Equal((LogLevel.Debug, path), (Utils.LoggerConfig.Level, Utils.LoggerConfig.FilePath));
            Utils.CustomLogger = lines;
            using (var solution = Drawn.Solution("module logged_det Detection\n"))
            using (var module = solution.CreateModule<IDetectionModule>("logged_det", false, 0))
            {
                module.Run(new Request(Drawn.Image()), out DetectionResponse _);
                Utils.LoggerConfig = new LoggerConfig { Level = LogLevel.Info, FilePath = path };
                // After switching to Info, this second run's debug line is not logged. That is why
                // exactly one "run module logged_det" entry is expected.
                module.Run(new Request(Drawn.Image(), new Rect(0, 0, 9, 9)), out DetectionResponse _);
                // The custom logger is removed before the second module is created, so "module
                // created" reaches it only once.
                Utils.CustomLogger = null!;
                using var after = solution.CreateModule<IDetectionModule>("logged_det", false, 0);
            }
            var logged = File.ReadAllText(path);
            Assert.Contains("solution loaded", logged);
            Assert.Contains("run module logged_det", logged);
            lock (lines.Seen)
            {
                Assert.Contains((LogLevel.Info, "module created: logged_det"), lines.Seen);
                Assert.Single(lines.Seen, x => x == (LogLevel.Debug, "run module logged_det"));
                Assert.Single(lines.Seen, x => x.Text == "module created: logged_det");
            }
        }
        finally
        {
            // The logging settings are process-wide, so they are reset here for the tests that
            // follow.
            Utils.CustomLogger = null!;
            Utils.LoggerConfig = new LoggerConfig { Level = LogLevel.Info, FilePath = "" };
            File.Delete(path);
        }
    }

    [Fact]
    public void LicenceCallsRefuseWithoutALicenceServer()
    {
        // Without a bound licence, the info text says so and bind, unbind and refresh each throw
        // LicenseError.
        Assert.Contains("no licence is bound", Utils.LicenseInfo);
        foreach (var call in new Action[] { () => Utils.BindLicenseKey("KEY"), () => Utils.UnbindLicenseKey("KEY"), Utils.RefreshLicenseStatus })
        {
            Assert.Equal(ErrorCode.LicenseError, Assert.Throws<VimoException>(call).Code);
        }
    }
}
