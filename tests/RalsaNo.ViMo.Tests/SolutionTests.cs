/*
 * Loads one solution text by file, by bytes and by the obsolete string overload, then checks the
 * module list, names, edges and one module's info. The text uses '#' comment lines, "module id
 * Type [name]" and "edge from to". Further tests check the error codes for a missing file, an
 * unknown type, an edge to an undeclared module, queries before loading and an unknown id.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RalsaNo.ViMo;

namespace RalsaNo.ViMo.Tests;

public class SolutionTests
{
    /// <summary>
    /// Text after the type becomes the module's name, spaces included. seg and cls have none, so
    /// their names equal their ids.
    /// </summary>
    internal const string Text = """
        # two detectors feeding a classifier
        module det Detection Object finder
        module seg Segmentation
        module cls Classification
        edge det cls
        edge seg cls
        """;

    public static TheoryData<string> Loaders => new() { "file", "bytes", "string" };

    [Theory]
    [MemberData(nameof(Loaders))]
    public void LoadedSolutionAnswersWhatItsTextSays(string loader)
    {
        using var solution = new Solution();
        switch (loader)
        {
            case "file":
                var path = Path.GetTempFileName();
                File.WriteAllText(path, Text);
                solution.LoadFromFile(path);
                File.Delete(path);
                break;
            case "bytes":
                solution.LoadFromMemory(Encoding.UTF8.GetBytes(Text));
                break;
            default:
#pragma warning disable CS0618
                // The string overload is marked obsolete, so the warning is silenced just around
                // this call.
                solution.LoadFromMemory(Text);
#pragma warning restore CS0618
                break;
        }

        var infos = solution.ModuleInfoList.ToList();
        Assert.Equal(new[] { "det", "seg", "cls" }, infos.Select(x => x.Id));
        Assert.Equal(new[] { ModuleType.Detection, ModuleType.Segmentation, ModuleType.Classification },
            infos.Select(x => x.Type));
        Assert.Equal(new[] { "Object finder", "seg", "cls" }, infos.Select(x => x.Name));
        Assert.Equal(new[] { Tuple.Create("det", "cls"), Tuple.Create("seg", "cls") }, solution.EdgeList);

        var det = solution.GetModuleInfo("det");
        Assert.Equal(ModuleType.Detection, det.Type);
        // A module's ModelVersion equals the library's Utils.Version, which must not be empty.
        Assert.Equal(Utils.Version, det.ModelVersion);
        Assert.False(string.IsNullOrEmpty(Utils.Version));
    }

    [Fact]
    public void LoadErrorsCarryTheirCodes()
    {
        using var solution = new Solution();
        var missing = Assert.Throws<VimoException>(() => solution.LoadFromFile("/nonexistent/solution.txt"));
        Assert.Equal(ErrorCode.FileNotExists, missing.Code);

        var badLine = Assert.Throws<VimoException>(() =>
            solution.LoadFromMemory(Encoding.UTF8.GetBytes("module a Detection\nmodule b Unknown\n")));
        Assert.Equal(ErrorCode.SolutionLoadFailed, badLine.Code);
        Assert.Contains("line 2", badLine.Message);

        var badEdge = Assert.Throws<VimoException>(() =>
            solution.LoadFromMemory(Encoding.UTF8.GetBytes("module a Detection\nedge a b\n")));
        Assert.Equal(ErrorCode.SolutionLoadFailed, badEdge.Code);
    }

    [Fact]
    public void QueriesFailOnUnknownIdsAndUnloadedSolutions()
    {
        using var solution = new Solution();
        // Queries before any load throw NotInit.
        var notInit = Assert.Throws<VimoException>(() => solution.ModuleInfoList);
        Assert.Equal(ErrorCode.NotInit, notInit.Code);

        solution.LoadFromMemory(Encoding.UTF8.GetBytes(Text));
        var unknown = Assert.Throws<VimoException>(() => solution.GetModuleInfo("nope"));
        Assert.Equal(ErrorCode.InvalidArgument, unknown.Code);
    }
}
