using Microsoft.Win32.SafeHandles;
using OpenCvSharp;
using System;
using System.Collections.Generic;

using RalsaNo.ViMo.Container;
using RalsaNo.ViMo.Core;

namespace RalsaNo.ViMo
{
    public static class Utils
    {
        /// <summary>   Gets the version. </summary>
        ///
        /// <value> The version. </value>
        public static string Version
        {
            get => Common.InteropServices.PtrToStringUTF8(ViMoStd.InferenceApi.GetVersion());
        }

        /// <summary>
        /// The result is computed by the engine; the three inputs are serialized and the aligned
        /// rect is read back.
        /// </summary>
        public static Rect RoiAlign(in Rect roi, in Point shifting, in Size padding)
        {
            using var valueRoi = ValueSerializer.Serialize<Rect>(in roi);
            using var valueShifting = ValueSerializer.Serialize<Point>(in shifting);
            using var valuePadding = ValueSerializer.Serialize<Size>(in padding);

            VimoException.ThrowOnError(ViMoStd.InferenceApi.RoiAlign(
                valueRoi.DangerousGetHandle(),
                valueShifting.DangerousGetHandle(),
                valuePadding.DangerousGetHandle(),
                out nint pointer));
            return ValueSerializer.Deserialize<Rect>(in pointer);
        }

        public static void Visualize(in Response rsp, ref Mat image)
        {
            // The runtime type is passed so the fields of the derived response are serialized, not
            // only those of the base Response.
            using var rspValue = ValueSerializer.Serialize(rsp, rsp.GetType());
            using var valueImage = ValueSerializer.Serialize<Mat>(in image);
            VimoException.ThrowOnError(ViMoStd.InferenceApi.Visualize(
                rspValue.DangerousGetHandle(), valueImage.DangerousGetHandle(), out nint pointer));
            using var retValue = new Value(pointer);
            // The result is cloned before the native value is disposed, so the caller's image does
            // not depend on memory the engine frees.
            image = ValueSerializer.Deserialize<Mat>(in retValue).Clone();
        }


        /// <summary>   Convert responses to bounding box. </summary>
        ///
        /// <exception cref="VimoException">    . </exception>
        ///
        /// <param name="rsp">  The response infomation. </param>
        /// <returns>   A list of bounding boxes with label names. </returns>
        public static IEnumerable<Tuple<string, Rect>> ConvertResponseToBoundingBox(in Response rsp)
        {
            using var rspValue = ValueSerializer.Serialize(rsp, rsp.GetType());
            VimoException.ThrowOnError(ViMoStd.InferenceApi.ConvertResponseToBoundingBox(rspValue.DangerousGetHandle(), out IntPtr pointer));
            return ValueSerializer.Deserialize<List<Tuple<string, Rect>>>(in pointer);
        }

        /// <summary>
        /// Convert responses to bounding box with mask.
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns>
        /// A list of bounding bo(xlabel, bbox, mask) with label name.
        /// </returns>
        /// <exception cref="VimoException"></exception>
        public static IEnumerable<RegionMaskInfo> ConvertResponseToBoundingBoxAndMask(in Response rsp)
        {
            using var rspValue = ValueSerializer.Serialize(rsp, rsp.GetType());
            VimoException.ThrowOnError(ViMoStd.InferenceApi.ConvertResponseToBoundingBoxAndMask(rspValue.DangerousGetHandle(), out IntPtr pointer));
            return ValueSerializer.Deserialize<List<RegionMaskInfo>>(in pointer);
        }

        /// <summary>
        /// Convert responses to min area rect with mask.
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns>
        /// A list which item is tuple of (xlabel, rotatedRect, mask).
        /// </returns>
        /// <exception cref="VimoException"></exception>
        public static IEnumerable<RegionMaskInfo> ConvertResponseToMinAreaRectAndMask(in Response rsp)
        {
            using var rspValue = ValueSerializer.Serialize(rsp, rsp.GetType());
            VimoException.ThrowOnError(ViMoStd.InferenceApi.ConvertResponseToMinAreaRectAndMask(rspValue.DangerousGetHandle(), out IntPtr pointer));
            return ValueSerializer.Deserialize<List<RegionMaskInfo>>(in pointer);
        }

        /// <summary>
        /// Convert responses to min area rect.
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns>
        /// A list which item is tuple of (xlabel, rotatedRect).
        /// </returns>
        /// <exception cref="VimoException"></exception>
        public static IEnumerable<Tuple<string, RotatedRect>> ConvertResponseToMinAreaRect(in Response rsp)
        {
            using var rspValue = ValueSerializer.Serialize(rsp, rsp.GetType());
            VimoException.ThrowOnError(ViMoStd.InferenceApi.ConvertResponseToMinAreaRect(rspValue.DangerousGetHandle(), out IntPtr pointer));
            return ValueSerializer.Deserialize<List<Tuple<string, RotatedRect>>>(in pointer);
        }

        /// <summary>   Gets or sets the configuration. </summary>
        ///
        /// <exception cref="VimoException">    . </exception>
        ///
        /// <value> The configuration. </value>
        public static LoggerConfig LoggerConfig
        {
            get
            {
                VimoException.ThrowOnError(ViMoStd.InferenceApi.GetLoggingConfig(
                    out LogLevel level, out nint pointer));
                return new LoggerConfig
                {
                    Level = level,
                    FilePath = ValueSerializer.Deserialize<string>(in pointer)
                };
            }

            set
            {
                // A null FilePath is passed through here, not replaced with a default.
                using var path = ValueSerializer.Serialize<string>(value.FilePath, null);
                VimoException.ThrowOnError(ViMoStd.InferenceApi.SetLoggingConfig(value.Level, path.DangerousGetHandle()));
            }
        }
        /// <summary>
        /// Keeps the delegate in a static field so the garbage collector cannot collect it while
        /// native code still holds the callback.
        /// </summary>
        private static ViMoStd.InferenceApi.LoggerCallBack _callback;
        /// <summary>   Sets a custom logger. </summary>
        ///
        /// <exception cref="VimoException">    . </exception>
        ///
        /// <value> The custom logger. </value>
        public static ILogger CustomLogger
        {
            set
            {
                if (value == null)
                {
                    // Clears the native callback before dropping the managed reference, so the
                    // engine never calls into a delegate that has been collected.
                    VimoException.ThrowOnError(ViMoStd.InferenceApi.SetCustomLogger(null));
                    _callback = null;
                }
                else
                {
                    // The delegate is stored before it is registered, so it stays referenced
                    // during and after the native call.
                    _callback = value.Log;
                    VimoException.ThrowOnError(ViMoStd.InferenceApi.SetCustomLogger(_callback));
                }
            }
        }

        /// <summary>   Gets license information. </summary>
        ///
        /// <exception cref="VimoException">    . </exception>
        ///
        /// <value> Information describing the license. </value>
        public static string LicenseInfo
        {
            get
            {
                VimoException.ThrowOnError(ViMoStd.InferenceApi.GetLicenseInfo(
                    out IntPtr pointer));
                return ValueSerializer.Deserialize<string>(in pointer);
            }
        }

        /// <summary>   Bind license key </summary>
        ///
        /// <exception cref="VimoException">    . </exception>
        ///
        /// <param name="key">  The license key. </param>
        public static void BindLicenseKey(in string key)
        {
            using var valueKey = ValueSerializer.Serialize<string>(in key);
            VimoException.ThrowOnError(ViMoStd.InferenceApi.BindLicenseKey(valueKey.DangerousGetHandle()));
        }

        /// <summary>   Unbind license key. </summary>
        ///
        /// <exception cref="VimoException">    . </exception>
        ///
        /// <param name="key">  The license key. </param>
        public static void UnbindLicenseKey(in string key)
        {
            using var valueKey = ValueSerializer.Serialize<string>(in key);
            VimoException.ThrowOnError(ViMoStd.InferenceApi.UnbindLicenseKey(valueKey.DangerousGetHandle()));
        }

        /// <summary>   Refreshs the license status. </summary>
        ///
        /// <exception cref="VimoException">    . </exception>
        public static void RefreshLicenseStatus()
        {
            VimoException.ThrowOnError(ViMoStd.InferenceApi.RefreshLicenseStatus());
        }
    }
}
