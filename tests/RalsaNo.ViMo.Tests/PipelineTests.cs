/*
 * Runs a two-module solution in which det's boxes feed cls. The pipeline ending at cls detects A
 * and B and classifies each found region. Tests cover typed and AnyResponse runs, batches,
 * per-module params and their file round trip, the options overload, and the error codes for
 * misuse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenCvSharp;
using RalsaNo.ViMo;

namespace RalsaNo.ViMo.Tests;

public class PipelineTests : IDisposable
{
    private readonly Solution _solution = Drawn.Solution("module det Detection\nmodule cls Classification\nedge det cls\n");
    private readonly Request _request = new(Drawn.Image());

    public void Dispose() => _solution.Dispose();

    [Fact]
    public void DetectedObjectsAreClassifiedOneByOne()
    {
        using var pipelines = _solution.CreatePipelines("cls", false, 0);
        // ModuleInfos lists the chain from the first module to the requested one. ModuleType is
        // that of the last.
        Assert.Equal(new[] { "det", "cls" }, pipelines.ModuleInfos.Select(x => x.Id));
        Assert.Equal(ModuleType.Classification, pipelines.ModuleType);

        pipelines.Run(_request, out ResponseList<ClassificationResponse> rsps);
        // Item1 is the region each box found, and Item2 the classification run on it. Each region
        // is wholly inside a drawn rectangle, so it is labelled foreground, and its Roi equals
        // that region.
        Assert.Equal(new[] { Drawn.A, Drawn.B }, rsps.Select(x => x.Item1));
        Assert.All(rsps, x => Assert.Equal("foreground", x.Item2.Labels.Single().Label));
        Assert.Equal(new[] { Drawn.A, Drawn.B }, rsps.Select(x => x.Item2.Roi));
    }

    [Fact]
    public void AnyResponseRunsGiveAnnotationsPerPairAndPerRequest()
    {
        using var pipelines = _solution.CreatePipelines("det", false, 0);
        // A pipeline ending at det gives one pair for the request. Its annotations are the two
        // boxes, each with four corner points.
        pipelines.Run(_request, out ResponseList<AnyResponse> single);
        var annotations = Assert.Single(single).Item2.Annotations.ToList();
        Assert.Equal(new[] { "foreground", "foreground" }, annotations.Select(a => a.Label));
        Assert.Equal(new[] { 1f, Drawn.ScoreB }, annotations.Select(a => a.Score));
        Assert.Equal(4, annotations[0].Points.Count());

        var requests = new[] { _request, new Request(Drawn.Image(), new Rect(0, 0, 40, 40)) };
        pipelines.Run(requests, out IEnumerable<ResponseList<AnyResponse>> batch);
        // The batch gives one list per request. The second request's region, 0,0 40x40, holds only
        // A, so it has one annotation.
        Assert.Equal(new[] { 2, 1 }, batch.Select(list => list.Single().Item2.Annotations.Count()));
    }

    [Fact]
    public void ParamsByModuleIdSteerTheRunAndSurviveAFile()
    {
        using var pipelines = _solution.CreatePipelines("cls", false, 0);
        var strict = new DetectionParams();
        strict.ScoreThresholds["foreground"] = 0.9f;
        pipelines.SetParams("det", strict);
        Assert.Equal(0.9f, pipelines.GetParams<DetectionParams>("det").ScoreThresholds["foreground"]);
        pipelines.Run(_request, out ResponseList<ClassificationResponse> rsps);
        // Params are set by module id. A 0.9 threshold on det drops B (≈ 0.78), so cls only
        // receives A.
        Assert.Equal(new[] { Drawn.A }, rsps.Select(x => x.Item1));

        var path = Path.GetTempFileName();
        try
        {
            pipelines.SaveParams(path);
            pipelines.SetParams("det", new DetectionParams());
            // Defaults are set before loading, so the 0.9 checked afterwards must come from the
            // saved file.
            pipelines.LoadParams(path);
        }
        finally
        {
            File.Delete(path);
        }
        Assert.Equal(0.9f, pipelines.GetParams<DetectionParams>("det").ScoreThresholds["foreground"]);
    }

    [Fact]
    public void OptionsOverloadBuildsTheSamePipeline()
    {
        // Options are keyed by module id, one entry for each module in the chain.
        var options = new Dictionary<string, Solution.InitOption> { ["det"] = new() { MaxBatch = 4 }, ["cls"] = new() };
        using var pipelines = _solution.CreatePipelines("cls", options);
        Assert.Equal(new[] { "det", "cls" }, pipelines.ModuleInfos.Select(x => x.Id));
        pipelines.Run(_request, out ResponseList<ClassificationResponse> rsps);
        Assert.Equal(2, rsps.Count);
    }

    [Fact]
    public void MisuseFailsWithItsCode()
    {
        using var pipelines = _solution.CreatePipelines("cls", false, 0);
        // The response type must match the pipeline's final module, and the params type must match
        // the named module. Either mismatch fails validation, and an unknown id fails with its own
        // message.
        var wrongResponse = Assert.Throws<VimoException>(() => pipelines.Run(_request, out ResponseList<DetectionResponse> _));
        Assert.Equal(ErrorCode.ValidateFailed, wrongResponse.Code);
        var wrongParams = Assert.Throws<VimoException>(() => pipelines.GetParams<DetectionParams>("cls"));
        Assert.Equal(ErrorCode.ValidateFailed, wrongParams.Code);
        var unknown = Assert.Throws<VimoException>(() => pipelines.SetParams("nope", new ClassificationParams()));
        Assert.Equal("module id not found", unknown.Message);
        var empty = Assert.Throws<VimoException>(() => pipelines.Run(new Request(new Mat()), out ResponseList<AnyResponse> _));
        Assert.Equal(ErrorCode.InvalidImageData, empty.Code);
    }
}
