using System.Text;
using OpenCvSharp;
using RalsaNo.ViMo;

namespace RalsaNo.ViMo.Tests;

/// <summary>
/// A drawn test image: black 100x80, a white rectangle A and a gray (200) rectangle B.
/// </summary>
internal static class Drawn
{
    public static readonly Rect A = new(10, 10, 20, 15);
    public static readonly Rect B = new(60, 40, 25, 20);
    public const float ScoreB = 200f / 255f;

    public static Mat Image()
    {
        var image = new Mat(80, 100, MatType.CV_8UC3, Scalar.Black);
        image.Rectangle(A, Scalar.White, -1);
        image.Rectangle(B, new Scalar(200, 200, 200), -1);
        return image;
    }

    public static Solution Solution(string text)
    {
        var solution = new Solution();
        solution.LoadFromMemory(Encoding.UTF8.GetBytes(text));
        return solution;
    }
}
