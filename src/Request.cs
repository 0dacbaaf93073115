/*
 * Request bundles an input image with the region to process: an axis-aligned Roi, a RotatedRoi, an
 * optional RoiMask and an InferRoiType naming which region applies. Each constructor fills only
 * some region fields, and any field it leaves out keeps its default: a zero Rect or RotatedRect,
 * and LegacyRotated for InferRoiType because it is the first enum member.
 */
using OpenCvSharp;

namespace RalsaNo.ViMo
{
    public enum InferRoiType
    {
        LegacyRotated,
        Regular,
        RotatedRoi
    }
    public class Request
    {
        public Request() { }
        /// <summary>
        /// Covers the whole image: for a 640x480 Mat, Roi is (0,0,640,480) and RotatedRoi is
        /// centred at (320,240) with size 640x480 and angle 0, while InferRoiType stays
        /// LegacyRotated.
        /// </summary>
        public Request(Mat image, Mat? roiMask = null)
        {
            this.Image = image;
            this.Roi = new OpenCvSharp.Rect(0, 0, this.Image.Cols, this.Image.Rows);
            // A null mask becomes an empty Mat, so RoiMask is never left null.
            this.RoiMask = roiMask is null ? new() : roiMask;
            this.RotatedRoi = new RotatedRect(new Point2f(this.Roi.Width * 0.5f, this.Roi.Height * 0.5f), new Size2f(this.Roi.Width, this.Roi.Height), 0); /* NOTICE: Fit to AABB */
        }
        /// <summary>
        /// RotatedRoi stays all-zero and InferRoiType stays LegacyRotated.
        /// </summary>
        public Request(Mat image, Rect roi, Mat? roiMask = null)
        {
            this.Image = image;
            this.Roi = roi;
            this.RoiMask = roiMask is null ? new() : roiMask;
        }
        /// <summary>
        /// Roi is left as an empty Rect (0,0,0,0).
        /// </summary>
        public Request(Mat image, RotatedRect rotatedRoi, Mat? roiMask = null)
        {
            this.Image = image;
            this.RotatedRoi = rotatedRoi;
            this.InferRoiType = InferRoiType.RotatedRoi;
            this.RoiMask = roiMask is null ? new() : roiMask;
        }

        public Request(Mat image, Rect roi, RotatedRect rotatedRoi, InferRoiType inferRoiType, Mat? roiMask = null)
        {
            this.Image = image;
            this.Roi = roi;
            this.RotatedRoi = rotatedRoi;
            this.InferRoiType = inferRoiType;
            this.RoiMask = roiMask is null ? new() : roiMask;
        }

        public Mat Image { get; set; } = new();
        public Mat RoiMask { get; set; } = new();
        public Rect Roi { get; set; }
        public RotatedRect RotatedRoi { get; set; }
        public InferRoiType InferRoiType { get; set; }
    };
}
