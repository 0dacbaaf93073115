/*
 * Converts between OpenCvSharp Mat objects and tensor Values, using the Mat's dimensions followed
 * by a final channel dimension as the tensor shape. Reading wraps the tensor's buffer in a Mat
 * without copying, unless the options ask for a deep copy. Writing hands over the Mat's own data
 * when it is continuous and no deep copy is requested; otherwise it copies the bytes into a
 * freshly created Value. Whichever of Mat.FromPixelData or the matching Mat constructor exists in
 * the loaded OpenCvSharp is found once by reflection and used to build Mats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace RalsaNo.ViMo.Core.Serialization.Converters.OpenCvSharp
{
    internal class MatConverter : ValueConverter<Mat>
    {
        /// <summary>
        /// Looked up once when the class is initialized; the field is null if the loaded
        /// OpenCvSharp has no static method with exactly these parameter types.
        /// </summary>
        private static readonly System.Reflection.MethodInfo? _fromPixelDataMethod =
            typeof(Mat).GetMethod("FromPixelData", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                null,
                new[] { typeof(IEnumerable<int>), typeof(MatType), typeof(IntPtr), typeof(IEnumerable<long>) },
                null);

        /// <summary>
        /// The constructor is only looked up when the static method is missing. At most one of
        /// these two fields is therefore non-null, and both are null if neither overload exists.
        /// </summary>
        private static readonly System.Reflection.ConstructorInfo? _constructor =
            _fromPixelDataMethod == null ? typeof(Mat).GetConstructor(
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
                null,
                new[] { typeof(IEnumerable<int>), typeof(MatType), typeof(IntPtr), typeof(IEnumerable<long>) },
                null) : null;

        /// <summary>
        /// Example: a Uint8 tensor with dims [480, 640, 3] gives sizes [480, 640] and type CV_8UC3.
        /// The result points into the tensor's mutable data, so without a deep copy it is only
        /// valid while that buffer lives.
        /// </summary>
        internal override Mat Read(in Value value, Type typeToConvert, ConverterOption options)
        {
            // Non-tensor values and zero-rank tensors both give an empty Mat instead of throwing.
            if (!value.IsTensor)
            {
                return new Mat();
            };
            var info = value.Info;
            if (info.Dims.Length == 0)
            {
                return new Mat();
            }
            // Every dimension except the last becomes a Mat size; the last one is the channel
            // count.
            var mat_sizes = info.Dims.Take(info.Dims.Length - 1).ToArray();
            MatType mat_type;
            switch (info.Type)
            {
                case ScalarType.Uint8: mat_type = MatType.CV_8U; break;
                case ScalarType.Int8: mat_type = MatType.CV_8S; break;
                case ScalarType.Uint16: mat_type = MatType.CV_16U; break;
                case ScalarType.Int16: mat_type = MatType.CV_16S; break;
                case ScalarType.Int32: mat_type = MatType.CV_32S; break;
                case ScalarType.Float32: mat_type = MatType.CV_32F; break;
                case ScalarType.Float64: mat_type = MatType.CV_64F; break;
                default: throw VimoException.Create(ErrorCode.InternalError, "unsupported tensor type to mat");
            }
            // MakeType combines the element depth with the channel count. Passing null steps lets
            // OpenCV assume densely packed rows.
            var mat = FromPixelData(mat_sizes, MatType.MakeType(mat_type.ToInt32(), info.Dims.Last()), value.TensorMutableData, null);
            // Clone gives the Mat its own buffer, so it no longer depends on the tensor's memory.
            if (options != null && options.MatDeepCopy)
            {
                mat = mat.Clone();
            }
            return mat;
        }

        /// <summary>
        /// Example: a 480x640 CV_8UC3 Mat gives shape [480, 640, 3] with type Uint8.
        /// </summary>
        internal override unsafe Value Write(Mat mat, ConverterOption options)
        {
            // An empty Mat becomes a zero-rank Uint8 tensor, which Read turns back into an empty
            // Mat.
            if (mat.Empty())
            {
                var shapeEmpty = new long[0];
                return Value.Create(in shapeEmpty, ScalarType.Uint8);
            }
            //create shape
            var shape = new long[mat.Dims + 1];
            for (var i = 0; i < shape.Length - 1; i++)
            {
                shape[i] = mat.Size(i);
            }
            shape[shape.Length - 1] = mat.Channels();
            ScalarType scalar_type;
            // Depth ignores the channel count, which already went into the last shape entry.
            switch (mat.Depth())
            {
                case MatType.CV_8U: scalar_type = ScalarType.Uint8; break;
                case MatType.CV_8S: scalar_type = ScalarType.Int8; break;
                case MatType.CV_16U: scalar_type = ScalarType.Uint16; break;
                case MatType.CV_16S: scalar_type = ScalarType.Int16; break;
                case MatType.CV_32S: scalar_type = ScalarType.Int32; break;
                case MatType.CV_32F: scalar_type = ScalarType.Float32; break;
                case MatType.CV_64F: scalar_type = ScalarType.Float64; break;
                default: throw VimoException.Create(ErrorCode.InternalError, "unsupported mat type");
            };
            // The copy path is used for an explicit deep copy and for non-continuous Mats such as
            // row ranges with padded strides. In both cases the bytes cannot simply be shared.
            if ((options != null && options.MatDeepCopy) || !mat.IsContinuous())
            {
                var buffer = Value.Create(shape, scalar_type);
                var target = buffer.TensorMutableData;
                // Clone always produces continuous data, so the bytes can be copied as one flat
                // block even when the source Mat had gaps between rows.
                var new_mat = mat.Clone();
                // Total times ElemSize is the packed byte size. Example: 10x20 CV_32FC3 gives 200
                // elements of 12 bytes each, so 2400 bytes.
                var length = (int)(mat.Total() * mat.ElemSize());
                var source = new Span<byte>(new_mat.Data.ToPointer(), length);
                var dest = new Span<byte>(target.ToPointer(), length);
                source.CopyTo(dest);
                // The clone is released once the raw copy from its buffer has finished.
                new_mat.Dispose();
                return buffer;
            }
            // The Mat's data pointer goes straight to Value.Create, with no copy made in this
            // method.
            return Value.Create(mat.Data, shape, scalar_type);
        }

        /// <summary>
        /// Builds a Mat through whichever reflected member was found, passing the arguments in the
        /// order of the parameter types used in both lookups.
        /// </summary>
        private static Mat FromPixelData(IEnumerable<int> sizes,
                           MatType type,
                           IntPtr data,
                           IEnumerable<long>? steps = null)
        {
#pragma warning disable CS8625
            var args = new object[] { sizes, type, data, steps };
#pragma warning restore CS8625

            if (_fromPixelDataMethod != null)
            {
                return (Mat)_fromPixelDataMethod.Invoke(null, args)!;
            }
            else if (_constructor != null)
            {
                return (Mat)_constructor.Invoke(args)!;
            }
            else
            {
                throw new InvalidOperationException("No method or constructor available to create Mat.");
            }
        }
    }
}
