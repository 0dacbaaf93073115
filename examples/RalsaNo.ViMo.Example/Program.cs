/*
 * Exits with 2 when fewer than four arguments are given and with 1 when the image cannot be read;
 * otherwise it returns 0 after writing the drawing. The solution's modules and edges are printed
 * first. The pipeline's per-region results then drive both the printed box lines and the drawing.
 * The solution, image and pipelines are disposed by their using declarations when Main returns.
 */
using System;
using OpenCvSharp;
using RalsaNo.ViMo;

namespace RalsaNo.ViMo.Example;

/// <summary>
/// Loads a solution, runs the pipeline of one module on an image, prints the boxes found in each
/// region and writes the image with the results drawn on it.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage: RalsaNo.ViMo.Example <solution> <image> <module id> <output.png>");
            return 2;
        }
        // Arguments after the fourth are ignored.
        var (solutionPath, imagePath, moduleId, outputPath) = (args[0], args[1], args[2], args[3]);

        using var solution = new Solution();
        solution.LoadFromFile(solutionPath);
        foreach (var info in solution.ModuleInfoList)
        {
            Console.WriteLine($"module {info.Id} {info.Type} \"{info.Name}\"");
        }
        foreach (var (from, to) in solution.EdgeList)
        {
            Console.WriteLine($"edge {from} -> {to}");
        }

        using var image = Cv2.ImRead(imagePath);
        if (image.Empty())
        {
            Console.Error.WriteLine($"cannot read image: {imagePath}");
            return 1;
        }
        using var pipelines = solution.CreatePipelines(moduleId, false, 0);
        pipelines.Run(new Request(image), out ResponseList<AnyResponse> results);

        // The results are drawn on a clone, so the image that was read stays as it is.
        var drawing = image.Clone();
        foreach (var (region, response) in results)
        {
            Console.WriteLine($"region {region.X},{region.Y} {region.Width}x{region.Height}");
            foreach (var (label, box) in Utils.ConvertResponseToBoundingBox(response))
            {
                Console.WriteLine($"  {label}: {box.X},{box.Y} {box.Width}x{box.Height}");
            }
            // The drawing is passed by ref, so each region's response adds to the same picture.
            Utils.Visualize(response, ref drawing);
        }
        Cv2.ImWrite(outputPath, drawing);
        Console.WriteLine($"wrote {outputPath}");
        return 0;
    }
}
