/*
 * Builds one solution holding a module for every ModuleType name after the first, then runs each
 * module kind on the drawn image. Results are checked against rectangles A and B. The checks also
 * cover the response forms, parameter effects, batching, region selection, saving and loading
 * params, and error codes. Each test gets its own solution and request, and Dispose releases the
 * solution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenCvSharp;
using RalsaNo.ViMo;

namespace RalsaNo.ViMo.Tests;

public class ModuleTests : IDisposable
{
    /// <summary>
    /// Skip(1) leaves out the first enum name. Each module's id is its type name in lower case, for
    /// example "module detection Detection", and the tests look modules up by these ids.
    /// </summary>
    private readonly Solution _solution = Drawn.Solution(string.Join("\n",
        Enum.GetNames<ModuleType>().Skip(1).Select(name => $"module {name.ToLowerInvariant()} {name}")));
    private readonly Request _request = new(Drawn.Image());

    public void Dispose() => _solution.Dispose();

    /// <summary>
    /// Gives the axis-aligned box from the points' minima and maxima, with width = max − min
    /// truncated to int. For (10,10),(30,10),(10,30) it gives Rect(10,10,20,20). So a polygon with
    /// corners at x and x+w compares equal to a Rect of width w.
    /// </summary>
    private static Rect BoxOf(IEnumerable<Point2f> points)
    {
        var p = points.ToList();
        return new Rect((int)p.Min(q => q.X), (int)p.Min(q => q.Y),
            (int)(p.Max(q => q.X) - p.Min(q => q.X)), (int)(p.Max(q => q.Y) - p.Min(q => q.Y)));
    }

    private static readonly Rect[] Both = { Drawn.A, Drawn.B };

    [Fact]
    public void ClassificationLabelsTheRegionByItsForegroundShare()
    {
        using var module = _solution.CreateModule<IClassificationModule>("classification", false, 0);
        module.Run(_request, out ClassificationResponse whole);
        var label = Assert.Single(whole.Labels);
        Assert.Equal(("background", 0), (label.Label, label.Id));
        // Over the whole 100x80 image, the score is the foreground area over the total: (300 +
        // 500) / 8000 = 0.1. The single label is background with id 0.
        Assert.Equal((20 * 15 + 25 * 20) / 8000f, label.Score, 4);

        // Rect(12,12,10,10) lies inside A (x 10..30, y 10..25), so every pixel is foreground and
        // the score is exactly 1. The response's Roi echoes the requested rectangle.
        module.Run(new Request(Drawn.Image(), new Rect(12, 12, 10, 10)), out ClassificationResponse inside);
        Assert.Equal(("foreground", 1, 1f), (inside.Labels.Single().Label, inside.Labels.Single().Id, inside.Labels.Single().Score));
        Assert.Equal(new Rect(12, 12, 10, 10), inside.Roi);
    }

    [Fact]
    public void DetectionBoxesLieOnTheDrawnRectangles()
    {
        using var module = _solution.CreateModule<IDetectionModule>("detection", false, 0);
        module.Run(_request, out DetectionResponse rsp);
        Assert.Equal(ModuleType.Detection, rsp.Type);
        Assert.Equal(new Rect(0, 0, 100, 80), rsp.Roi);
        Assert.Equal(Both, rsp.Boxes.Select(b => BoxOf(b.BoundingBox)));
        // Boxes come in the order A then B. A is white and scores 1, and B's gray 200 gives
        // 200/255.
        Assert.Equal(new[] { 1f, Drawn.ScoreB }, rsp.Boxes.Select(b => b.Score));
        Assert.All(rsp.Boxes, b => Assert.Equal("foreground", b.Label));
    }

    [Fact]
    public void DetRotationBoxesCarryPolygons()
    {
        using var module = _solution.CreateModule<IDetRotationModule>("detrotation", false, 0);
        module.Run(_request, out DetRotationResponse rsp);
        Assert.Equal(Both, rsp.Boxes.Select(b => BoxOf(b.Polys)));
        // The drawn rectangles are axis-aligned, so each box's angle is 0.
        Assert.All(rsp.Boxes, b => Assert.Equal(0f, b.Angle));
    }

    [Fact]
    public void OcrAndSequenceOcrReadOneBlockPerObject()
    {
        using var ocr = _solution.CreateModule<IOcrModule>("ocr", false, 0);
        using var sequence = _solution.CreateModule<ISequenceOcrModule>("sequenceocr", false, 0);
        ocr.Run(_request, out OcrResponse a);
        sequence.Run(_request, out OcrResponse b);
        // Both modules must give the same blocks. Only the response Type tells them apart.
        foreach (var rsp in new[] { a, b })
        {
            Assert.Equal(Both, rsp.Blocks.Select(x => BoxOf(x.Polygon)));
            Assert.All(rsp.Blocks, x => Assert.Equal(TextDirection.Forward, x.Direction));
        }
        Assert.Equal(ModuleType.SequenceOcr, b.Type);
    }

    [Fact]
    public void SegmentationMaskIsOneOnTheRectangles()
    {
        using var module = _solution.CreateModule<ISegmentationModule>("segmentation", false, 0);
        module.Run(_request, out SegmentationResponse rsp);
        Assert.Equal(new Size(100, 80), rsp.Mask.Size());
        // Right and Bottom are exclusive, so B's last pixel is at (Bottom − 1, Right − 1). The
        // point (5,5) is background.
        Assert.Equal(1, rsp.Mask.At<byte>(Drawn.A.Y, Drawn.A.X));
        Assert.Equal(1, rsp.Mask.At<byte>(Drawn.B.Bottom - 1, Drawn.B.Right - 1));
        Assert.Equal(0, rsp.Mask.At<byte>(5, 5));
        // Nonzero count: A 20*15 = 300 plus B 25*20 = 500.
        Assert.Equal(20 * 15 + 25 * 20, Cv2.CountNonZero(rsp.Mask));
        Assert.Equal(1, rsp.LabelMap["foreground"]);
        // With default params there is no score map and no region info.
        // ParamsRoundTripAndSteerTheResult shows both appearing once WithScoreMap and
        // WithRegionInfo are set.
        Assert.True(rsp.ScoreMap.Empty());
        Assert.Empty(rsp.RegionInfos);
    }

    [Fact]
    public void UadScoresTheForegroundShare()
    {
        using var module = _solution.CreateModule<IUADModule>("uad", false, 0);
        module.Run(_request, out UADResponse rsp);
        // Anomaly score is 800 foreground pixels out of 8000, i.e. 0.1. With default params that
        // counts as abnormal.
        Assert.Equal(800 / 8000f, rsp.AnomalyScore, 4);
        Assert.Equal("abnormal", rsp.Label);
        Assert.Equal(new Size(100, 80), rsp.Heatmap.Size());
        Assert.Equal(1f, rsp.Heatmap.At<float>(Drawn.A.Y, Drawn.A.X));
        Assert.Empty(rsp.AbnormalRegions);

        // A threshold of 0.5 is above 0.1, so the label turns normal. Turning the heatmap off
        // leaves an empty Mat. AreaThreshold 400 keeps B (500 px) and drops A (300 px), so one
        // region is left.
        module.Params = new UADParams { AbnormalThreshold = 0.5f, WithHeatmap = false, WithAbnormalRegion = true, AreaThreshold = 400 };
        module.Run(_request, out UADResponse tuned);
        Assert.Equal("normal", tuned.Label);
        Assert.True(tuned.Heatmap.Empty());
        Assert.Equal(Drawn.B, Assert.Single(tuned.AbnormalRegions).BoundingRect);
    }

    [Fact]
    public void MultiRoiPlacesItsParameterBoxesInTheRegion()
    {
        using var module = _solution.CreateModule<IMultiRoiModule>("multiroi", false, 0);
        var region = new Request(Drawn.Image(), new Rect(20, 10, 40, 20));
        module.Run(region, out MultiRoiResponse plain);
        // Without parameter boxes the only ROI is the request region itself.
        Assert.Equal(new[] { new Rect(20, 10, 40, 20) }, plain.Rois);

        module.Params = new MultiRoiParams
        {
            Boxes = new() { new MultiRoiBox { X = 0.5f, Width = 0.5f, Height = 0.5f },
                            new MultiRoiBox { Type = MultiRoiType.Pixel, X = 2, Y = 3, Width = 4, Height = 5 } }
        };
        module.Run(region, out MultiRoiResponse rsp);
        // The first box uses the default type and scales by the region 20,10 40x20. Its x is 20 +
        // 0.5*40 = 40, its y is 10, and its size is 0.5*40 = 20 by 0.5*20 = 10. The Pixel box is
        // only offset by the region origin: (20+2, 10+3) with size 4x5.
        Assert.Equal(new[] { new Rect(40, 10, 20, 10), new Rect(22, 13, 4, 5) }, rsp.Rois);
    }

    [Fact]
    public void MultiRotatedRoiPlacesItsParameterBoxesInTheRegion()
    {
        using var module = _solution.CreateModule<IMultiRotatedRoiModule>("multirotatedroi", false, 0);
        module.Run(_request, out MultiRotatedRoiResponse plain);
        // Without params the one ROI covers the whole image: centre (50,40), size 100x80, angle 0.
        Assert.Equal(new RotatedRect(new Point2f(50, 40), new Size2f(100, 80), 0), Assert.Single(plain.Rois));

        module.Params = new MultiRotatedRoiParams
        {
            Boxes = new() { new MultiRotatedRoiBox { CenterX = 0.5f, CenterY = 0.5f, Width = 0.1f, Height = 0.5f, Angle = 30 } }
        };
        module.Run(_request, out MultiRotatedRoiResponse rsp);
        // Fractions scale by the 100x80 image: centre (0.5*100, 0.5*80) = (50,40) and size
        // (0.1*100, 0.5*80) = (10,40). The angle 30 passes through unchanged.
        Assert.Equal(new RotatedRect(new Point2f(50, 40), new Size2f(10, 40), 30), Assert.Single(rsp.Rois));

        module.Params = new MultiRotatedRoiParams { Boxes = new() { new MultiRotatedRoiBox() } };
        module.Run(_request, out MultiRotatedRoiResponse whole);
        // A default-constructed box gives the same ROI as having no boxes at all.
        Assert.Equal(Assert.Single(plain.Rois), Assert.Single(whole.Rois));
    }

    [Fact]
    public void SmartMatchFindsEachTemplateUpToItsLimit()
    {
        using var module = _solution.CreateModule<ISmartMatchModule>("smartmatch", false, 0);
        module.Run(_request, out SmartMatchResponse none);
        // With no templates configured there are no results.
        Assert.Empty(none.Results);

        module.Params = new SmartMatchParams
        {
            TemplateParams = new()
            {
                ["logo"] = new SmartMatchTemplateParams { FindNum = 1 },
                ["bright"] = new SmartMatchTemplateParams { ScoreThreshold = 0.9 },
                ["none"] = new SmartMatchTemplateParams { ScoreThreshold = 1.1 },
            }
        };
        module.Run(_request, out SmartMatchResponse rsp);
        // logo finds only A, because FindNum 1 caps it at one match. bright's 0.9 threshold
        // excludes B, which scores 200/255 ≈ 0.78. none's 1.1 can never be reached, so it adds no
        // result and its status is Failed.
        Assert.Equal(new[] { ("logo", Drawn.A), ("bright", Drawn.A) },
            rsp.Results.Select(r => (r.Label, BoxOf(r.MatchedFeatures))));
        Assert.All(rsp.Results, r => Assert.Equal((1f, 1f), (r.ScaleX, r.ScaleY)));
        Assert.Equal(SmartMatchRunStatus.Success, rsp.RunStatus["logo"]);
        Assert.Equal(SmartMatchRunStatus.Failed, rsp.RunStatus["none"]);
    }

    [Fact]
    public void SocvAndUsocvVerifyEachCharacter()
    {
        using var socv = _solution.CreateModule<ISOCVModule>("socv", false, 0);
        socv.Run(_request, out SOCVResponse s);
        // There is one info per drawn rectangle, in the order A then B. B's foreground
        // verification score is its gray share 200/255.
        Assert.Equal(Both, s.SOCVInfos.Select(x => x.BoundingRect));
        Assert.Equal(Drawn.ScoreB, s.SOCVInfos.Last().VerificationLabelScores["foreground"]);
        Assert.Equal(Drawn.B, BoxOf(s.SOCVInfos.Last().CharacterInfo.Polygon));

        using var usocv = _solution.CreateModule<IUSOCVModule>("usocv", false, 0);
        usocv.Params = new USOCVParams { DefaultUSVerificationParams = new() { AbnormalThreshold = 0.1f } };
        usocv.Run(_request, out USOCVResponse u);
        // With an abnormal threshold of 0.1, B's anomaly score 1 − 200/255 ≈ 0.216 makes it
        // abnormal while A stays normal. B's heatmap has B's size, 25x20.
        Assert.Equal(new[] { "normal", "abnormal" }, u.USOCVInfos.Select(x => x.VerificationLabel));
        Assert.Equal(1 - Drawn.ScoreB, u.USOCVInfos.Last().AnomalyScore, 4);
        Assert.Equal(new Size(25, 20), u.USOCVInfos.Last().Heatmap.Size());
    }

    [Fact]
    public void BatchAnswersOneResponsePerRequest()
    {
        using var module = _solution.CreateModule<IDetectionModule>("detection", false, 0);
        var requests = new[] { _request, new Request(Drawn.Image(), new Rect(0, 0, 50, 40)) };
        module.Run(requests, out IEnumerable<DetectionResponse> rsps);
        // The whole image holds A and B. Rect(0,0,50,40) holds only A, because B starts at x 60.
        Assert.Equal(new[] { 2, 1 }, rsps.Select(r => r.Boxes.Count()));
    }

    [Fact]
    public void RequestFormsSelectTheRegion()
    {
        using var module = _solution.CreateModule<IDetectionModule>("detection", false, 0);
        // The region 50,30 50x50 reaches exactly the image's right and bottom edges and contains
        // only B.
        module.Run(new Request(Drawn.Image(), new Rect(50, 30, 50, 50)), out DetectionResponse byRect);
        Assert.Equal(new[] { Drawn.B }, byRect.Boxes.Select(b => BoxOf(b.BoundingBox)));

        var rotated = new RotatedRect(new Point2f(20, 17.5f), new Size2f(30, 25), 0);
        module.Run(new Request(Drawn.Image(), rotated), out DetectionResponse byRotated);
        // The rotated request has centre (20,17.5), size 30x25 and angle 0, so its corners span x
        // 5..35 and y 5..30. That gives Roi Rect(5,5,30,25), which contains A.
        Assert.Equal(new Rect(5, 5, 30, 25), byRotated.Roi);
        Assert.Equal(new[] { Drawn.A }, byRotated.Boxes.Select(b => BoxOf(b.BoundingBox)));

        // When both a rect and a rotated rect are given, InferRoiType.Regular selects the rect, so
        // only B is found.
        module.Run(new Request(Drawn.Image(), new Rect(50, 30, 50, 50), rotated, InferRoiType.Regular), out DetectionResponse regular);
        Assert.Equal(new[] { Drawn.B }, regular.Boxes.Select(b => BoxOf(b.BoundingBox)));
    }

    [Fact]
    public void ParamsRoundTripAndSteerTheResult()
    {
        using var detection = _solution.CreateModule<IDetectionModule>("detection", false, 0);
        Assert.True(detection.Params.NmsClassAgnostic);
        var changed = new DetectionParams { IoUThreshold = 0.25f, NmsClassAgnostic = false };
        changed.ScoreThresholds["foreground"] = 0.9f;
        changed.Roi.Type = RoiType.Pixel;
        detection.Params = changed;
        var back = detection.Params;
        // Values set through Params come back when read, including Roi.Type and the threshold
        // dictionary.
        Assert.Equal((0.25f, false, RoiType.Pixel), (back.IoUThreshold, back.NmsClassAgnostic, back.Roi.Type));
        Assert.Equal(changed.ScoreThresholds, back.ScoreThresholds);
        detection.Run(_request, out DetectionResponse rsp);
        // The 0.9 foreground threshold drops B (≈ 0.78) and leaves A.
        Assert.Equal(new[] { Drawn.A }, rsp.Boxes.Select(b => BoxOf(b.BoundingBox)));

        using var segmentation = _solution.CreateModule<ISegmentationModule>("segmentation", false, 0);
        segmentation.Params = new SegmentationParams { WithRegionInfo = true, WithScoreMap = true };
        segmentation.Run(_request, out SegmentationResponse seg);
        var info = seg.RegionInfos.Last();
        // For B, the area is 25*20 = 500, the long and short sides are 25 and 20, and the uniform
        // 200 fill gives mean 200 and range 0.
        Assert.Equal((Drawn.B, 500, 25f, 20f, 200f, 0), (info.BoundingRect, info.Area, info.LongSide, info.ShortSide, info.GrayMean, info.GrayRange));
        Assert.Equal(Drawn.ScoreB, seg.ScoreMap.At<float>(Drawn.B.Y, Drawn.B.X), 4);
    }

    [Fact]
    public void SavedParamsComeBackOnLoad()
    {
        using var module = _solution.CreateModule<ISOCVModule>("socv", false, 0);
        var path = Path.GetTempFileName();
        try
        {
            module.Params = new SOCVParams { CharacterRecognitionParams = new() { IoUThreshold = 0.7f, Order = OutputOrder.TopToBottom } };
            module.SaveParams(path);
            module.Params = new SOCVParams();
            // Params are reset to defaults before loading, so the checked values can only come
            // from the saved file.
            module.LoadParams(path);
            Assert.Equal(0.7f, module.Params.CharacterRecognitionParams.IoUThreshold);
            Assert.Equal(OutputOrder.TopToBottom, module.Params.CharacterRecognitionParams.Order);
        }
        finally
        {
            File.Delete(path);
        }
        // The file was deleted in finally, so loading again fails with FileNotExists.
        var missing = Assert.Throws<VimoException>(() => module.LoadParams(path));
        Assert.Equal(ErrorCode.FileNotExists, missing.Code);
    }

    [Fact]
    public void InfoAndMaxBatchSizeComeFromTheSolutionAndInitOption()
    {
        using var plain = _solution.CreateModule<IOcrModule>("ocr", false, 0);
        Assert.Equal(("ocr", ModuleType.Ocr), (plain.Info.Id, plain.Info.Type));
        // Created through the false, 0 overload, the module reports a max batch of 1. An
        // InitOption with MaxBatch 8 gives 8.
        Assert.Equal(1, plain.MaxBatchSize);
        using var batched = _solution.CreateModule<IOcrModule>("ocr", new Solution.InitOption { MaxBatch = 8 });
        Assert.Equal(8, batched.MaxBatchSize);
    }

    [Fact]
    public void MisuseFailsWithItsCode()
    {
        // Asking for a detection interface on the ocr module fails validation.
        var wrongType = Assert.Throws<VimoException>(() => _solution.CreateModule<IDetectionModule>("ocr", false, 0));
        Assert.Equal(ErrorCode.ValidateFailed, wrongType.Code);

        var module = _solution.CreateModule<IDetectionModule>("detection", false, 0);
        var empty = Assert.Throws<VimoException>(() => module.Run(new Request(new Mat()), out DetectionResponse _));
        Assert.Equal(ErrorCode.InvalidImageData, empty.Code);

        // After Dispose, even reading Info throws.
        module.Dispose();
        Assert.Throws<VimoException>(() => module.Info);
    }
}
