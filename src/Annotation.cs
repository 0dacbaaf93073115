using System.Collections.Generic;
using OpenCvSharp;

namespace RalsaNo.ViMo
{
    /// <summary>
    /// One result item from a module; which fields are filled depends on the module type.
    /// </summary>
    public struct Annotation
    {
        /// <summary>
        /// Points starts as an empty list and Label as an empty string, so consumers need not check
        /// them for null.
        /// </summary>
        public Annotation()
        {
            Score = 0f;
            Label = string.Empty;
            Points = new List<Point2f>();
            Id = 0;
            RotatedRect = default(RotatedRect);
        }

        /// <summary>
        /// The probability or score of annotation hit.
        /// </summary>
        public float Score { get; set; }

        /// <summary>
        /// Text label for annotation. 
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Polygon or other geometry.
        /// </summary>
        public IEnumerable<Point2f> Points { get; set; }

        /// <summary>
        /// For Detection, it is the class id of object.
        /// For other modules, it is reserved field.
        /// </summary>
        public int Id { get; set; }

        public RotatedRect RotatedRect { get; set; }
    }
}
